using System;
using System.Data;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace EvnoTia.ARScan.Data.ARScanDBLib.DataSets
{
    /// <summary>
    /// Base of the typed tables. Each public property of the row class is one column, with the
    /// property's name and type, so a SqlCeDataAdapter fills the table by the database's column
    /// names.
    /// </summary>
    public abstract class TypedTable<TRow> : TypedTableBase<TRow> where TRow : TypedRow
    {
        protected TypedTable(string tableName)
        {
            TableName = tableName;
            foreach (PropertyInfo property in typeof(TRow).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                Columns.Add(property.Name, property.PropertyType);
        }

        public int Count
        {
            get { return Rows.Count; }
        }

        public TRow this[int index]
        {
            get { return (TRow)Rows[index]; }
        }

        protected TRow NewTypedRow()
        {
            return (TRow)NewRow();
        }

        protected override Type GetRowType()
        {
            return typeof(TRow);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return (DataRow)Activator.CreateInstance(typeof(TRow), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { builder }, null);
        }
    }

    /// <summary>
    /// Base of the typed rows. Reading a null column throws, as in a generated typed DataSet.
    /// </summary>
    public abstract class TypedRow : DataRow
    {
        protected TypedRow(DataRowBuilder builder) : base(builder)
        {
        }

        protected T Get<T>([CallerMemberName] string column = null)
        {
            try
            {
                return (T)this[column];
            }
            catch (InvalidCastException e)
            {
                throw new StrongTypingException("The value for column '" + column + "' in table '" + Table.TableName + "' is DBNull.", e);
            }
        }

        protected void Set(object value, [CallerMemberName] string column = null)
        {
            this[column] = value;
        }
    }
}
