/*
 * Pins ResultDataManager's tallies. Successes, failures and skips each go to their own collection,
 * with the item name as ResultMessage and either the caller's reason or a default code.
 * IsContainsSuccess is computed from TotalCount rather than from the success list, and
 * ReleaseResultData empties everything. getInstence returns one shared instance, while a plain new
 * instance keeps tests apart.
 */
using GarviVo.Transfer.ResultData;
using Xunit;

namespace GarviVo.Tests
{
    public class ResultDataManagerTests
    {
        [Fact]
        public void SharedManagerTalliesATransfer()
        {
            ResultDataManager manager = ResultDataManager.getInstence();
            // The shared instance outlives each test, so it is cleared before and after use to
            // keep tallies from leaking between tests.
            manager.ReleaseResultData();
            manager.TotalCount = 3;

            manager.AddSuccessToCollection("song.mp3");
            manager.AddFailedToCollection("movie.mp4");
            manager.AddSkipToCollection("book.epub");

            Assert.Same(manager, ResultDataManager.getInstence());
            Assert.Equal("song.mp3", manager.SuccessCollection[0].ResultMessage);
            // Without a caller reason, a success is recorded as "0", a failure as "-1" and a skip
            // as "-2".
            Assert.Equal("0", manager.SuccessCollection[0].Reason);
            Assert.Equal("-1", manager.FailedCollection[0].Reason);
            Assert.Equal("-2", manager.SkipCollection[0].Reason);
            Assert.True(manager.IsContainsSuccess);
            manager.ReleaseResultData();
        }

        [Fact]
        public void CallersReasonIsKept()
        {
            ResultDataManager manager = new ResultDataManager();

            manager.AddFailedToCollection("movie.mp4", "disk full");
            manager.AddSkipToCollection("song.mp3", "exists");

            Assert.Equal("disk full", manager.FailedCollection[0].Reason);
            Assert.Equal("movie.mp4", manager.FailedCollection[0].ResultMessage);
            Assert.Equal("exists", manager.SkipCollection[0].Reason);
        }

        [Fact]
        public void SuccessIsDerivedFromTotalLessSkipsAndFailures()
        {
            ResultDataManager manager = new ResultDataManager();
            manager.AddSuccessToCollection("song.mp3");
            // With TotalCount still 0, the recorded success doesn't count, because
            // IsContainsSuccess ignores SuccessCollection.
            Assert.False(manager.IsContainsSuccess);

            manager.TotalCount = 10;
            for (int i = 0; i < 3; i++)
                manager.AddSkipToCollection("skip" + i);
            for (int i = 0; i < 6; i++)
                manager.AddFailedToCollection("failed" + i);
            // A total of 10 less 3 skips and 6 failures leaves 1, so a success is counted. One
            // more failure leaves 0 and turns it false.
            Assert.True(manager.IsContainsSuccess);

            manager.AddFailedToCollection("failed6");
            Assert.False(manager.IsContainsSuccess);
        }

        [Fact]
        public void ReleaseEmptiesEverything()
        {
            ResultDataManager manager = new ResultDataManager();
            manager.TotalCount = 2;
            manager.AddSuccessToCollection("a");
            manager.AddFailedToCollection("b");
            manager.AddSkipToCollection("c");

            manager.ReleaseResultData();

            // Release also resets TotalCount to 0, so it has to be set again before the next
            // batch.
            Assert.Equal(0, manager.TotalCount);
            Assert.Empty(manager.SuccessCollection);
            Assert.Empty(manager.FailedCollection);
            Assert.Empty(manager.SkipCollection);
            Assert.False(manager.IsContainsSuccess);
        }
    }
}
