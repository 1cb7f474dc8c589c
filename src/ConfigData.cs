/*
 * Plain data shapes that Newtonsoft.Json fills from the launcher's config.json and version files.
 * Property names match the JSON keys as written.
 */
namespace CyriBex
{

    class LauncherConfig_PromotionalItem
    {
        /// <summary>
        /// 1-based slot number; CarouselManager subtracts 1 to index the carousel.
        /// </summary>
        public int carousel_id { get; set; }
        public string image { get; set; }
        public string url { get; set; }
    }

    class LauncherConfig_UpdateItem
    {
        /// <summary>
        /// 1-based; ElementManager uses update_id - 1 as the entry index.
        /// </summary>
        public int update_id { get; set; }
        public string date { get; set; }
        public string text { get; set; }
        public string url { get; set; }
    }

    class LauncherConfig
    {
        public LauncherConfig_PromotionalItem[] promotional_items { get; set; }
        public LauncherConfig_UpdateItem[] update_items { get; set; }
    }

    class VersionConfig
    {
        public string launcher_version { get; set; }
        public string game_version { get; set; }
        public VersionConfig()
        {
            launcher_version = "";
            game_version = "";
        }
    }
}
