/*
 * Wraps the item price breaks in a DataSet built in the constructor. Each row ties a break
 * quantity for one item to six price levels, keyed by ItemUID. The row reads and writes every
 * value through the base row's Get and Set.
 */
using System;
using System.Data;

namespace EvnoTia.ARScan.Data.ARScanDBLib.DataSets
{
    /// <summary>
    /// Typed DataSet: the price breaks of TblItemPriceMatrix.
    /// </summary>
    public class DatasetARScanDBItemPriceMatrix : DataSet
    {
        public DatasetARScanDBItemPriceMatrix()
        {
            DataSetName = "DatasetARScanDBItemPriceMatrix";
            ItemPriceMatrix = new ItemPriceMatrixDataTable();
            Tables.Add(ItemPriceMatrix);
        }

        public ItemPriceMatrixDataTable ItemPriceMatrix { get; private set; }

        public class ItemPriceMatrixDataTable : TypedTable<ItemPriceMatrixRow>
        {
            public ItemPriceMatrixDataTable() : base("ItemPriceMatrix")
            {
            }
        }

        public class ItemPriceMatrixRow : TypedRow
        {
            internal ItemPriceMatrixRow(DataRowBuilder builder) : base(builder)
            {
            }

            public Guid ItemUID { get { return Get<Guid>(); } set { Set(value); } }
            /// <summary>
            /// Program's one break has QuantityOver 10 and LevelA 3.5 for Widget, and LevelB to
            /// LevelF stay 0 as Add fills them. No key is declared here, so nothing shown stops
            /// several breaks per item.
            /// </summary>
            public decimal QuantityOver { get { return Get<decimal>(); } set { Set(value); } }
            public decimal LevelA { get { return Get<decimal>(); } set { Set(value); } }
            public decimal LevelB { get { return Get<decimal>(); } set { Set(value); } }
            public decimal LevelC { get { return Get<decimal>(); } set { Set(value); } }
            public decimal LevelD { get { return Get<decimal>(); } set { Set(value); } }
            public decimal LevelE { get { return Get<decimal>(); } set { Set(value); } }
            public decimal LevelF { get { return Get<decimal>(); } set { Set(value); } }
            public string RowVersion { get { return Get<string>(); } set { Set(value); } }
        }
    }
}
