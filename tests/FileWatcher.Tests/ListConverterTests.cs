/*
 * Checks the list-to-table converters. ListConverter makes one column per public property in
 * declaration order. A nullable int becomes an int column, and null becomes DBNull. DataSetHelper
 * also copes with element types that have no properties and with getters that throw.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Xunit;

namespace FileWatcher.Tests
{
    public class ListConverterTests
    {
        public class Row
        {
            public string Name { get; set; }

            public int? Count { get; set; }
        }

        public class BrokenRow
        {
            public string Name { get; set; } = "x";

            public string Broken => throw new InvalidOperationException();

            public string Last { get; set; } = "y";
        }

        [Fact]
        public void ListConverterMakesOneColumnPerPropertyAndNullBecomesDbNull()
        {
            DataTable table = ListConverter.ToDataTable(new List<FileWatcherSetting> { new FileWatcherSetting { SourceUncPath = "/a", ReceiverMailAddresses = null, IncludeSubdirectories = true } });
            // The columns follow FileWatcherSetting's properties: path, receivers, subdirectories.
            // The null receivers end up as DBNull.
            Assert.Equal(new object[] { "/a", DBNull.Value, true }, table.Rows[0].ItemArray);

            var rows = new List<Row> { new Row { Name = "a", Count = 1 }, new Row() };
            foreach (DataTable set in new[] { ListConverter.ToDataSet(rows).Tables[0], ListConverter.ToDataTable(rows) })
            {
                Assert.Equal(typeof(int), set.Columns["Count"].DataType);
                Assert.Equal(new object[] { "a", 1 }, set.Rows[0].ItemArray);
                // A Row with no values gives DBNull in both columns, also for the int column made
                // from int?.
                Assert.Equal(new object[] { DBNull.Value, DBNull.Value }, set.Rows[1].ItemArray);
            }
        }

        [Fact]
        public void DataSetHelperToleratesValueTypesAndFailingGetters()
        {
            // For int, which has no properties here, one column named after the type holds one
            // number per row, so row 1 is 4.
            DataTable numbers = DataSetHelper.ToDataSet<int>(new List<int> { 3, 4 }).Tables[0];
            Assert.Equal("Int32", numbers.Columns[0].ColumnName);
            Assert.Equal(4, numbers.Rows[1][0]);

            DataTable list = new List<BrokenRow> { new BrokenRow() }.ToDataSet().Tables[0];
            // In the list overload, only the throwing getter gives DBNull, and Last still gets
            // "y".
            Assert.Equal(new object[] { "x", DBNull.Value, "y" }, list.Rows[0].ItemArray);

            DataTable single = DataSetHelper.ToDataSet(new BrokenRow()).Tables[0];
            // In the single-object overload, the failure also leaves every later column DBNull, so
            // Last is not filled.
            Assert.Equal(new object[] { "x", DBNull.Value, DBNull.Value }, single.Rows[0].ItemArray);
        }
    }
}
