// Stand-in for the ERP's order objects (Fennotor.Interop.UniV3.Orders): a header that goes into
// c..ORDRE and lines that go into c..VARELNORDRE, saved through the plug-in's own connection.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Fennotor.Interop.UniV3.Orders.OrderNumberProviders;
using Fennotor.Interop.UniV3.UserConnections;

namespace Fennotor.Interop.UniV3.Orders.OrderNumberProviders
{
    public class ContractingOrderNumberProvider
    {
        private readonly IUniClientConnection connection;

        public ContractingOrderNumberProvider(IUniClientConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>The next free order number.</summary>
        public int GetNextOrderNumber()
        {
            return connection.GetSQL<int>("SELECT ISNULL(MAX(Ordrenr),0)+1 FROM c..ORDRE");
        }
    }
}

namespace Fennotor.Interop.UniV3.Orders
{
    public class UniOrder
    {
        private readonly IUniClientConnection connection;
        private readonly ContractingOrderNumberProvider numberProvider;

        public IDictionary<string, object> Header { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public DataTable Rows { get; } = new DataTable();

        public UniOrder(IUniClientConnection connection, ContractingOrderNumberProvider numberProvider)
        {
            this.connection = connection;
            this.numberProvider = numberProvider;
            foreach (string column in new[] { "Ordrenr", "Varenr", "Varetekst", "TrackingID", "itemnr", "anbudtype", "Antall", "Pris" })
                Rows.Columns.Add(column);
        }

        /// <summary>
        /// An order without a number takes the provider's next one and is inserted into c..ORDRE;
        /// the rows are inserted into c..VARELNORDRE. A database error gives false.
        /// </summary>
        public bool Save()
        {
            try
            {
                object number;
                if (!Header.TryGetValue("Ordrenr", out number) || Convert.ToInt32(number) == 0)
                {
                    Header["Ordrenr"] = numberProvider.GetNextOrderNumber();
                    Insert("c..ORDRE", Header.Keys.ToList(), Header.Values.ToList(), "LastEdit");
                }
                foreach (DataRow row in Rows.Rows)
                {
                    var columns = Rows.Columns.Cast<DataColumn>().Where(c => row[c] != DBNull.Value).ToList();
                    Insert("c..VARELNORDRE", columns.Select(c => c.ColumnName).ToList(), columns.Select(c => row[c]).ToList(), null);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void Insert(string table, IList<string> columns, IList<object> values, string editColumn)
        {
            var names = columns.ToList();
            var parameters = Enumerable.Range(1, values.Count).Select(i => "@" + i).ToList();
            if (editColumn != null)
            {
                names.Add(editColumn);
                parameters.Add("GETDATE()");
            }
            connection.Execute("INSERT INTO " + table + " (" + string.Join(", ", names) + ") VALUES (" + string.Join(", ", parameters) + ")", values.ToArray());
        }
    }
}
