/*
 * Pins the profiles DeviceEntity builds for a model: codec support and bitrates, screen and video
 * sizes, app counts, LatestVersion, and the IsLiuHai and IsNoSaveCDB flags. The model constructor
 * fills the profile, while the parameterless one leaves every value at its default. Changing
 * IPodFamilyType later moves only the two flags, so the tests show those are read from the current
 * family rather than stored at construction.
 */
using GarviVo;
using GarviVo.Converter.MediaEntity;
using Xunit;

namespace GarviVo.Tests
{
    public class DeviceEntityTests
    {
        [Fact]
        public void ModelGetsItsMediaAndScreenProfile()
        {
            // iPhone_4 serves as the full reference profile: both video codecs, video up to
            // 1920x1080 on a 960x640 screen, a screen app count of 16 and version 7.1.2.
            DeviceEntity device = new DeviceEntity(IPodFamily.iPhone_4);

            Assert.Equal(IPodFamily.iPhone_4, device.IPodFamilyType);
            Assert.True(device.IsSupportH264);
            Assert.Equal(31192000L, device.H264VideoMaxBitrate);
            Assert.True(device.IsSupportMPEG4);
            Assert.Equal(2500000L, device.MPEG4VideoMaxBitrate);
            Assert.Equal(MediaFormatEnum.AAC, device.MPEG4AudioFormat);
            Assert.Equal(960, device.ScreenWidth);
            Assert.Equal(640, device.ScreenHeight);
            Assert.Equal(1920, device.VideoMaxWidth);
            Assert.Equal(1080, device.VideoMaxHeight);
            Assert.True(device.IsSupportMP3);
            Assert.True(device.IsSupportAAC);
            Assert.Equal(320000L, device.AudioMaxBitrate);
            Assert.Equal("7.1.2", device.LatestVersion);
            Assert.Equal(16, device._deviceScreenAppCount);
            Assert.False(device.IsLiuHai);
            Assert.False(device.IsNoSaveCDB);
        }

        /// <summary>
        /// The rows set the two flags independently: iPhone_X has only IsLiuHai, iPhone_SE_GEN2 has
        /// only IsNoSaveCDB, iPhone_XR has both and iPhone_8 has neither. Neither flag can be
        /// derived from the other.
        /// </summary>
        [Theory]
        [InlineData(IPodFamily.iPhone_X, true, false)]
        [InlineData(IPodFamily.iPhone_XR, true, true)]
        [InlineData(IPodFamily.iPhone_SE_GEN2, false, true)]
        [InlineData(IPodFamily.iPhone_8, false, false)]
        public void LiuHaiAndNoSaveCDBAreSeparateLists(IPodFamily family, bool liuHai, bool noSaveCDB)
        {
            DeviceEntity device = new DeviceEntity(family);

            Assert.Equal(liuHai, device.IsLiuHai);
            Assert.Equal(noSaveCDB, device.IsNoSaveCDB);
        }

        [Fact]
        public void ModelSkippedByFirstSwitchKeepsNoIconCountOrVersionButGetsMediaLimits()
        {
            // iPod_Classic gets no app counts and a null LatestVersion, yet it still has codec and
            // screen values. A null version therefore doesn't mean an empty profile.
            DeviceEntity device = new DeviceEntity(IPodFamily.iPod_Classic);

            Assert.Equal(0, device._deviceScreenAppCount);
            Assert.Equal(0, device._deviceHomeAppCount);
            Assert.Null(device.LatestVersion);
            Assert.True(device.IsSupportH264);
            Assert.Equal(1500000L, device.H264VideoMaxBitrate);
            Assert.Equal(320, device.ScreenWidth);
        }

        [Fact]
        public void IPadGetsHomeAppCountAndVideoCappedBelowScreen()
        {
            // For iPad_3 only the home app count is set, and its VideoMaxWidth of 1920 sits below
            // its 2048 screen width, so video limits aren't the screen size.
            DeviceEntity device = new DeviceEntity(IPodFamily.iPad_3);

            Assert.Equal(6, device._deviceHomeAppCount);
            Assert.Equal(0, device._deviceScreenAppCount);
            Assert.Equal("9.3.5", device.LatestVersion);
            Assert.Equal(2048, device.ScreenWidth);
            Assert.Equal(1920, device.VideoMaxWidth);
        }

        [Fact]
        public void ModelWithoutH264HasNoH264AudioWhileEarlyPhonesHaveBoth()
        {
            DeviceEntity nano = new DeviceEntity(IPodFamily.iPod_Nano_Gen3);
            DeviceEntity phone = new DeviceEntity(IPodFamily.iPhone_3GS);

            Assert.False(nano.IsSupportH264);
            // Without H.264 support, the H.264 audio format stays Unknown rather than falling back
            // to AAC.
            Assert.Equal(MediaFormatEnum.Unknown, nano.H264AudioFormat);
            Assert.True(phone.IsSupportH264);
            Assert.Equal(1500000L, phone.H264VideoMaxBitrate);
            Assert.Equal(MediaFormatEnum.AAC, phone.H264AudioFormat);
            Assert.Equal(160000L, phone.H264AudioMaxBitrate);
            Assert.True(phone.IsSupportMPEG4);
        }

        [Fact]
        public void AudioOnlyModelsHaveNoVideoAndOnlyLaterOnesPlayAAC()
        {
            DeviceEntity first = new DeviceEntity(IPodFamily.iPod_Shuffle_Gen1);
            DeviceEntity later = new DeviceEntity(IPodFamily.iPod_Shuffle_Gen2);

            Assert.False(first.IsSupportMPEG4);
            Assert.Equal(0, first.ScreenWidth);
            Assert.True(first.IsSupportMP3);
            // iPod_Shuffle_Gen1 plays MP3 only and has a screen width of 0. From Gen2, AAC is
            // supported, still without H.264.
            Assert.False(first.IsSupportAAC);
            Assert.False(later.IsSupportH264);
            Assert.True(later.IsSupportAAC);
        }

        [Fact]
        public void EmptyEntityHasNoProfileAtAll()
        {
            DeviceEntity empty = new DeviceEntity();

            // default(IPodFamily) is iPod_Gen1_Gen2, value 0. The parameterless entity therefore
            // carries a real model while every capability stays false or zero.
            Assert.Equal(default(IPodFamily), empty.IPodFamilyType);
            Assert.False(empty.IsSupportMP3);
            Assert.False(empty.IsSupportAAC);
            Assert.Equal(0L, empty.AudioMaxBitrate);
            Assert.Equal(0, empty.ScreenWidth);
            Assert.Null(empty.LatestVersion);
            Assert.False(empty.IsLiuHai);
            Assert.False(empty.IsNoSaveCDB);
            // The same family through the model constructor is an audio player.
            Assert.True(new DeviceEntity(empty.IPodFamilyType).IsSupportMP3);
        }

        [Fact]
        public void ChangingTheFamilyLaterMovesOnlyTheComputedFlags()
        {
            DeviceEntity device = new DeviceEntity(IPodFamily.iPhone_4);

            // After the change, IsLiuHai and IsNoSaveCDB follow iPhone_XR while ScreenWidth and
            // LatestVersion keep iPhone_4's values. Building a new entity is the only way to get a
            // whole new profile.
            device.IPodFamilyType = IPodFamily.iPhone_XR;

            Assert.True(device.IsLiuHai);
            Assert.True(device.IsNoSaveCDB);
            Assert.Equal(960, device.ScreenWidth);
            Assert.Equal("7.1.2", device.LatestVersion);
        }
    }
}
