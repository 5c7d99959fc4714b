/*
 * Holds three string settings, with Width replacing an empty value by "10" on both read and write.
 */
using System.Web;



namespace MELNOTIX.VSFA.Web.Base.Common
{
    class MyTable
    {
        private string width;
        private string cellType;
        private string autoMerged;
        public string Width
        {
            get {
                // Only an empty string is replaced; a null width stays null, because null == "" is
                // false.
                if (width == "")
                {
                    width = "10";
                }
                return width;
            }
            set
            {
                width = value;
                if (width == "")
                {
                    width = "10";
                }
            }
        }

        public string AutoMerged
        {
            get { return autoMerged; }
            set { autoMerged = value; }
        }

        public string CellType
        {
            get { return cellType; }
            set { cellType = value; }
        }
    }
}
