/*
 * Wraps one DataTable in a read-write property, which stays null until a caller assigns it.
 */
using System.Data;

namespace Cometan2
{
    public class ViewModel
    {

        private DataTable dataTable;

        public DataTable DataTable
        {
            get { return dataTable; }
            set { dataTable = value; }
        }
        public ViewModel()
        {

        }
    }
}
