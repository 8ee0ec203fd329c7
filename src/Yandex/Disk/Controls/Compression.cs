/*
 * Defines an event delegate, a two-valued position enum and the event arguments that carry that
 * value to handlers.
 */
using System;
using System.Runtime.CompilerServices;

namespace Yandex.Disk.Controls
{
    public delegate void OnCompression(object sender, CompressionEventArgs e);

    public enum CompressionType
    {
        Top, Bottom,
    }

    public class CompressionEventArgs : EventArgs
    {
        /// <summary>
        /// The protected setter lets only this class and its subclasses set it.
        /// </summary>
        public CompressionType Type { get; protected set; }

        public CompressionEventArgs(CompressionType type)
        {
            Type = type;
        }
    }

}
