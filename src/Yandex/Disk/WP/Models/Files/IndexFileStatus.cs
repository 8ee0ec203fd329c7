/*
 * Enumerates file index states with explicit values zero through four.
 */
namespace Yandex.Disk.WP.Models.Files
{
  public enum IndexFileStatus
  {
    Deleted = 0,
    FileCreatedOrChanged = 1,
    FolderCreatedOrChanged = 2,
    NotUsed = 3,
    Unknown = 4
  }
}
