/*
 * Reads device model names from the command line, prints the DeviceEntity profile of each valid
 * model, and tallies the outcomes in the shared ResultDataManager. All names go into the GarviVo
 * queue first, so TotalCount can be set from its length before the queue is drained. Each dequeued
 * name that isn't an IPodFamily member is recorded as a skip. Every other name is profiled and
 * recorded as a success. The last lines report the tallies and print the success count as
 * big-endian bytes.
 */
using System;
using GarviVo;
using GarviVo.Converter.ConvertTools;
using GarviVo.Converter.MediaEntity;
using GarviVo.DeviceBackup.MBDB_Parse;
using GarviVo.Transfer.ResultData;

namespace GarviVo.Example
{
    /// <summary>
    /// Prints the DeviceEntity profile of each device model named on the command line and tallies
    /// the names with ResultDataManager.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: dotnet run --project example -- NAME... (IPodFamily names, e.g. iPhone_X iPad_8)");
                return 0;
            }
            // This is the GarviVo.Converter.ConvertTools queue with EnQueue, DeQueue and Length,
            // because System.Collections.Generic isn't imported here.
            Queue<string> names = new Queue<string>();
            foreach (string arg in args)
            {
                names.EnQueue(arg);
            }
            ResultDataManager result = ResultDataManager.getInstence();
            // TotalCount has to be set after every name is queued and before any is dequeued,
            // because IsContainsSuccess is TotalCount less skips and failures. For "iPhone_X foo"
            // the total is 2 and one skip leaves 1, so IsContainsSuccess is true.
            result.TotalCount = names.Length;
            while (names.Length > 0)
            {
                string name = names.DeQueue();
                // IsDefined with a string matches member names exactly, so a numeric argument such
                // as "3" or a name in a different case is skipped rather than reaching Enum.Parse.
                if (!Enum.IsDefined(typeof(IPodFamily), name))
                {
                    string reason = "not an IPodFamily model";
                    result.AddSkipToCollection(name, reason);
                    Console.WriteLine("{0}: skipped, {1}", name, reason);
                    continue;
                }
                DeviceEntity device = new DeviceEntity((IPodFamily)Enum.Parse(typeof(IPodFamily), name));
                // LatestVersion can be null for some models, such as iPod_Classic, which is why
                // "none" is the fallback.
                Console.WriteLine("{0}: screen {1}x{2}, video {3}x{4}, H.264 {5}, MPEG-4 {6}, AAC {7}, MP3 {8}, LatestVersion {9}, IsLiuHai {10}, IsNoSaveCDB {11}",
                    name, device.ScreenWidth, device.ScreenHeight, device.VideoMaxWidth, device.VideoMaxHeight,
                    device.IsSupportH264, device.IsSupportMPEG4, device.IsSupportAAC, device.IsSupportMP3,
                    device.LatestVersion ?? "none", device.IsLiuHai, device.IsNoSaveCDB);
                result.AddSuccessToCollection(name);
            }
            Console.WriteLine("successes {0}, skips {1}, IsContainsSuccess {2}",
                result.SuccessCollection.Count, result.SkipCollection.Count, result.IsContainsSuccess);
            // With two successes this prints 00-00-00-02, with the most significant byte first.
            Console.WriteLine("successes as big-endian bytes: {0}",
                BitConverter.ToString(BigEndianBitConverter.Int32ToBytes(result.SuccessCollection.Count)));
            return 0;
        }
    }
}
