/*
 * Checks SQLHelper.ProcessingSQL: a query without a where gets " where 1=1 " appended, one with a
 * where gets "1=1 and " inserted after that keyword, a trailing -- is dropped, and whitespace-only
 * input comes back unchanged.
 */
using Will.Trilobita.Engine;
using Xunit;

namespace Trilobita.Tests
{
    public class SQLHelperTests
    {
        [Fact]
        public void ProcessingSQL_AppendsOrSplicesWhereAndDropsComments()
        {
            Assert.Equal("select * from Student where 1=1 ", SQLHelper.ProcessingSQL("select * from Student"));
            Assert.Equal("select * from Student where 1=1 and  id=1", SQLHelper.ProcessingSQL("select * from Student where id=1--"));
            // Literals keep their case; only the first standalone where is spliced.
            Assert.Equal("select * from Somewhere WHERE 1=1 and  Name='Ann' and ID in (select ID from T where X=1)",
                SQLHelper.ProcessingSQL("select * from Somewhere WHERE Name='Ann' and ID in (select ID from T where X=1)"));
            // A query whose where already begins with 1=1 is returned as it is.
            Assert.Equal("select * from T where 1=1 and X", SQLHelper.ProcessingSQL("select * from T where 1=1 and X"));
            Assert.Equal("  ", SQLHelper.ProcessingSQL("  "));
        }
    }
}
