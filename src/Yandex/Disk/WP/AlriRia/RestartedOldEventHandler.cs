/*
 * Declares a delegate type taking no arguments and returning nothing.
 */
namespace Yandex.Disk.WP.AlriRia
{
  public delegate void RestartedOldEventHandler();
}
