/*
 * Exposes fixed plugin identity values as static read-only properties, each returning the Value of
 * a matching member each time it is read.
 */
using System;

namespace MelveVo.Plugin.Marketplace.Otto
{
    public static class PluginLog
    {
        public const int ReleaseVersion = 100;

        public static string SystemName => SystemNameText.Value;
        public static string SystemName2 => SystemName2Text.Value;
        public static string SystemName3 => SystemName3Text.Value;
        public static string SystemName2All => SystemName2AllText.Value;
        public static string Folder => FolderText.Value;
        /// <summary>
        /// Builds a new DateTime on every read instead of storing one.
        /// </summary>
        public static DateTime NopCommerceReleaseDate => new(2025, 10, 20);
    }
}
