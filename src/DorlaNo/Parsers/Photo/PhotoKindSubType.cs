/*
 * Defines two uint-backed photo enums: a depth level from 0 to 3, and a kind subtype whose
 * explicit values keep panoramas, live photos and screenshots below 100 and slow motion,
 * time-lapse and screen recording above 100.
 */
using System;

namespace DorlaNo.Parsers.Photo
{
    public enum PhotoDepthType : uint
    {
        None = 0,
        /// <summary>
        /// Type 1
        /// </summary>
        Normal = 1,
        /// <summary>
        /// Type 2
        /// </summary>
        Improver = 2,
        /// <summary>
        /// Type 3
        /// </summary>
        HighPrecision = 3,
    }

    public enum PhotoKindSubType : uint
    {
        None = 0,
        Panoramas = 1,
        LivePhoto = 2,
        Screenshots = 10,
        SlowMov = 101,
        TimeLapse = 102,
        ScreenRecording = 103
    }
}
