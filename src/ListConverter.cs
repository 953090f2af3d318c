/*
 * Extension methods in the global namespace that copy a list into a DataTable or a DataSet, with
 * one column per property of T and one row per element. ToDataTable reads the properties through
 * TypeDescriptor, while ToDataSet uses reflection on public properties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.Reflection;

public static class ListConverter
{
    public static DataTable ToDataTable<T>(this IList<T> data)
    {
        PropertyDescriptorCollection properties =
           TypeDescriptor.GetProperties(typeof(T));
        // One buffer is reused for every row. Rows.Add copies its values into the new row, so
        // overwriting the buffer for the next item does not change earlier rows.
        object[] values = new object[properties.Count];
        using (DataTable table = new DataTable())
        {
            for (int i = 0; i < properties.Count; i++)
            {
                PropertyDescriptor prop = properties[i];
                // DataColumn does not take Nullable types, so int? becomes an int column.
                table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
            }
            foreach (T item in data)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // Null values are passed on as they are; unlike ToDataSet, nothing is turned
                    // into DBNull.Value here.
                    values[i] = properties[i].GetValue(item);
                }
                table.Rows.Add(values);
            }
            return table;
        }
    }

    public static DataSet ToDataSet<T>(this IList<T> list)
    {
        Type elementType = typeof(T);
        using (DataSet ds = new DataSet())
        {
            using (DataTable t = new DataTable())
            {
                ds.Tables.Add(t);

                //add a column to table for each public property on T
                var propInfo = elementType.GetProperties();
                foreach (var item in propInfo)
                {
                    Type t1 = item.PropertyType;
                    Type ColType = Nullable.GetUnderlyingType(t1) ?? t1;
                    t.Columns.Add(item.Name, ColType);
                }

                //go through each property on T and add each value to the table
                foreach (T item in list)
                {
                    DataRow row = t.NewRow();
                    // propInfo from the column loop is reused, so cell names always match the
                    // column names.
                    foreach (PropertyInfo info in propInfo)
                    {
                        // A null property value is stored as DBNull.Value.
                        row[info.Name] = info.GetValue(item, null) ?? DBNull.Value;
                    }
                    t.Rows.Add(row);
                }
            }
            return ds;
        }
    }
}
