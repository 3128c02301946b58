using System.Collections.Generic;
using System.Linq;
using QueryDeliver.ViewModels;
using Xunit;

namespace FrontEnd.Tests.QueryDeliver
{
    /// <summary>
    /// The delivery widget's row model: ShowDataFromFile builds one row from the fifty fields of a reply line,
    /// and the grid reads and rewrites cells by column name.
    /// </summary>
    public class QueryDeliverDataViewModelTests
    {
        [Fact]
        public void RowKeepsEachFieldInItsColumnAndNotifiesOnlyRealChanges()
        {
            string[] cols = Enumerable.Range(0, 50).Select(i => "v" + i).ToArray();
            var row = new QueryDeliverDataViewModel("B-A", cols[0], cols[1], cols[2], cols[3], cols[4], cols[5], cols[6], cols[7], cols[8], cols[9],
                cols[10], cols[11], cols[12], cols[13], cols[14], cols[15], cols[16], cols[17], cols[18], cols[19],
                cols[20], cols[21], cols[22], cols[23], cols[24], cols[25], cols[26], cols[27], cols[28], cols[29],
                cols[30], cols[31], cols[32], cols[33], cols[34], cols[35], cols[36], cols[37], cols[38], cols[39],
                cols[40], cols[41], cols[42], cols[43], cols[44], cols[45], cols[46], cols[47], cols[48], cols[49]);

            for (int i = 0; i < 50; i++)
                Assert.Equal("v" + i, row["Col" + i]);

            var changed = new List<string>();
            row.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            row["Col7"] = "v7";
            row["Col7"] = "x";
            Assert.Equal("x", row.Col7);
            Assert.Equal(new[] { "Col7" }, changed);
        }
    }
}
