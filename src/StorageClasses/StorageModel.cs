/*
 * Holds one storage entry's path and the flag StorageHelper sets when listing it succeeded.
 */
namespace Velrenia.StorageClasses
{
    class StorageModel
    {

private string pathdir;
	private bool is_mounted;

		public string Pathdir {
			get { return pathdir; }
			set { pathdir = value; }
		}
		public bool Is_mounted {
			get { return is_mounted; }
			set { is_mounted = value; }
		}
    }
}
