/*
 * Turns a list or a single object into a DataSet with one table, using reflection on the static
 * type T rather than on each item's runtime type. For a value type T the table has one column
 * named after the type. Otherwise it has one column per public property, with Nullable types
 * unwrapped because a DataColumn cannot hold them. The list overloads add one row per element, and
 * the single-object overload adds exactly one row. A List<T> is routed to the IList<T> version.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace FileWatcher
{
    public static class DataSetHelper
    {
        public static DataSet ToDataSet<T>(this IList<T> list)
        {
            // typeof(T) is used, so properties that exist only on a derived runtime type get no
            // column.
            Type elementType = typeof(T);
            DataSet ds = new DataSet();
            DataTable t = new DataTable();
            ds.Tables.Add(t);

            //add a column to table for each public property on T
            if (elementType.IsValueType)
            {
                Type ColType = Nullable.GetUnderlyingType(elementType) ?? elementType;
                // For T = int this makes one column "Int32" of type int, and each element fills
                // that single cell of its row.
                t.Columns.Add(elementType.Name, ColType);
            }
            else
            {
                var propInfo = elementType.GetProperties();
                foreach (var item in propInfo)
                {
                    Type t1 = item.PropertyType;
                    Type ColType = Nullable.GetUnderlyingType(t1) ?? t1;
                    t.Columns.Add(item.Name, ColType);
                }
            }

            //go through each property on T and add each value to the table
            foreach (T item in list)
            {
                DataRow row = t.NewRow();
                if (elementType.IsValueType)
                {
                    row[elementType.Name] = item;
                }
                else
                {
                    try
                    {
                        foreach (PropertyInfo info in elementType.GetProperties())
                        {
                            // A try around each property means a getter that throws leaves only
                            // that cell empty, and the rest of the row is still filled.
                            try
                            {
                                // A null value is stored as DBNull.Value, which the unwrapped
                                // column type accepts where null is not.
                                row[info.Name] = info.GetValue(item, null) ?? DBNull.Value;
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Trace.WriteLine(ex.ToString());
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(ex.ToString());
                    }

                }

                t.Rows.Add(row);
            }
            return ds;
        }

        /// <summary>
        /// Wandelt eine List um; ohne diese Überladung nähme list.ToDataSet() die für ein einzelnes Objekt.
        /// </summary>
        public static DataSet ToDataSet<T>(this List<T> list)
        {
            // The cast makes the call bind to the IList<T> overload instead of back to this one.
            return ToDataSet((IList<T>)list);
        }

        public static DataSet ToDataSet<T>(this T item)
        {
            Type elementType = typeof(T);
            DataSet ds = new DataSet();
            DataTable t = new DataTable();
            ds.Tables.Add(t);

            //add a column to table for each public property on T
            if (elementType.IsValueType)
            {
                Type ColType = Nullable.GetUnderlyingType(elementType) ?? elementType;
                t.Columns.Add(elementType.Name, ColType);
            }
            else
            {
                var propInfo = elementType.GetProperties();
                foreach (var propitem in propInfo)
                {
                    Type t1 = propitem.PropertyType;
                    Type ColType = Nullable.GetUnderlyingType(t1) ?? t1;
                    t.Columns.Add(propitem.Name, ColType);
                }
            }

            DataRow row = t.NewRow();
            if (elementType.IsValueType)
            {
                row[elementType.Name] = item;
            }
            else
            {
                try
                {
                    foreach (PropertyInfo info in elementType.GetProperties())
                    {
                        // Here one try wraps the whole loop, so a throwing getter stops the
                        // remaining properties from being set, yet the partly filled row is still
                        // added.
                        row[info.Name] = info.GetValue(item, null) ?? DBNull.Value;
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.ToString());
                }
            }

            t.Rows.Add(row);

            return ds;
        }


    }
}
