using System.Collections.Generic;
using Yandex.Disk.WP.Models.Files;

namespace Yandex.Disk.WP.Portable.Types
{
    /// <summary>
    /// The outcome of a server call: whether it succeeded, and a message or value.
    /// </summary>
    public class NetResult
    {
        public NetResult(string response, bool succeeded)
        {
            Response = response;
            Succeeded = succeeded;
        }

        public string Response { get; private set; }
        public bool Succeeded { get; private set; }
    }

    /// <summary>
    /// The outcome of a folder listing; Response is the listed folder's path.
    /// </summary>
    public class NetListResult : NetResult
    {
        public NetListResult(string response, bool succeeded)
            : base(response, succeeded)
        {
        }

        public NetListResult(string response, bool succeeded, NetFile folder)
            : base(response, succeeded)
        {
            Folder = folder;
        }

        /// <summary>The folder as the server describes it, when listed.</summary>
        public NetFile Folder { get; private set; }
    }

    /// <summary>
    /// The outcome of a move; ExistsItems are the items not moved because they exist at the target.
    /// </summary>
    public class NetResultMove : NetResult
    {
        public NetResultMove(string response, bool succeeded)
            : this(response, succeeded, null)
        {
        }

        public NetResultMove(string response, bool succeeded, List<string> existsItems)
            : base(response, succeeded)
        {
            ExistsItems = existsItems ?? new List<string>();
        }

        public List<string> ExistsItems { get; private set; }

        /// <summary>
        /// The existing items one a line, or "" when there are none.
        /// </summary>
        public string GetExistsString()
        {
            return string.Join("\n", ExistsItems);
        }
    }

    public class ImageSize
    {
        public int Height { get; set; }
        public int Width { get; set; }
    }
}
