using Will.Trilobita.Engine;
using Xunit;

namespace Trilobita.Tests
{
    public class SQLHelperTests
    {
        [Fact]
        public void ProcessingSQL_AppendsOrSplicesWhereAndDropsComments()
        {
            Assert.Equal("select * from student where 1=1 ", SQLHelper.ProcessingSQL("select * from Student"));
            Assert.Equal("select * from student where 1=1 and  id=1", SQLHelper.ProcessingSQL("select * from Student where id=1--"));
            Assert.Equal("select * from T where 1=1 and X", SQLHelper.ProcessingSQL("select * from T where 1=1 and X"));
            Assert.Equal("  ", SQLHelper.ProcessingSQL("  "));
        }
    }
}
