using System.Data;

namespace Cometan2
{
    public class ViewModel
    {

        /// <summary>
        /// Starts null until the setter runs; callers must handle null.
        /// </summary>
        private DataTable mr;

        public DataTable DataTable
        {
            get { return mr; }
            // Stores the reference as given, without copying the table.
            set { mr = value; }
        }
        public ViewModel()
        {

        }
    }
}
