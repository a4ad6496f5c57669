/*
 * Names each device model the library profiles. DeviceEntity takes a member to pick a profile, and
 * the example accepts a command-line argument only if it matches a member name exactly.
 */
namespace GarviVo
{
    public enum IPodFamily
    {
        /// <summary>
        /// Device models grouped by line (iPod, iPhone, iPad), implicitly numbered from iPod_Gen1_Gen2 = 0.
        /// </summary>
        iPod_Gen1_Gen2, iPod_Gen3, iPod_Gen4, iPod_Gen4_2, iPod_Gen5, iPod_Mini, iPod_Classic,
        iPod_Nano_Gen1, iPod_Nano_Gen2, iPod_Nano_Gen3, iPod_Nano_Gen4, iPod_Nano_Gen5, iPod_Nano_Gen6, iPod_Nano_Gen7,
        iPod_Shuffle_Gen1, iPod_Shuffle_Gen2, iPod_Shuffle_Gen3, iPod_Shuffle_Gen4,
        iPod_Touch_1, iPod_Touch_2, iPod_Touch_3, iPod_Touch_4, iPod_Touch_5, iPod_Touch_6, iPod_Touch_7,
        /// <summary>
        /// Values follow declaration order, so iPhone is 25 and iPhone_X is 42; inserting a member
        /// anywhere shifts every value after it.
        /// </summary>
        iPhone, iPhone_3G, iPhone_3GS, iPhone_4, iPhone_4S, iPhone_5, iPhone_5C, iPhone_5S, iPhone_6, iPhone_6_Plus,
        iPhone_6S, iPhone_6S_Plus, iPhone_SE, iPhone_7, iPhone_7_Plus, iPhone_8, iPhone_8_Plus, iPhone_X, iPhone_XR,
        iPhone_XS, iPhone_XS_Max, iPhone_11, iPhone_11_Pro, iPhone_11_Pro_Max, iPhone_SE_GEN2, iPhone_12_Mini, iPhone_12,
        iPhone_12_Pro, iPhone_12_Pro_Max,
        /// <summary>
        /// The iPad line starts at 54 and the list ends at 80 with iPad_Pro_12_9_GEN5. Renaming a
        /// member changes which names the example accepts.
        /// </summary>
        iPad_1, iPad_2, iPad_3, iPad_4, iPad_5, iPad_6, iPad_7, iPad_8,
        iPad_Air, iPad_Air2, iPad_Air3, iPad_Air4,
        iPad_mini, iPad_mini_2, iPad_mini_3, iPad_mini_4, iPad_mini_5,
        iPad_Pro_9_7_GEN1, iPad_Pro_12_9_GEN1, iPad_Pro_10_5_GEN2, iPad_Pro_12_9_GEN2,
        iPad_Pro_11_GEN1, iPad_Pro_12_9_GEN3, iPad_Pro_11_GEN2, iPad_Pro_12_9_GEN4, iPad_Pro_11_GEN3, iPad_Pro_12_9_GEN5
    }
}
