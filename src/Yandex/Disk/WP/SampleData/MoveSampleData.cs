/*
 * Design-time values for a move view: new-folder dialog hidden, app bar shown.
 */
namespace Yandex.Disk.WP.SampleData
{
    public class MoveSampleData
    {
        public bool IsNewFolderDialogVis
        {
            get { return false; }
        }

        public bool IsAppBarVisible
        {
            get { return true; }
        }
    }
}
