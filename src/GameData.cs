/*
 * Mirrors the data object of the game/info reply so JsonUtility can fill it in one call.
 * GameMain.ApplyGameData reads it and copies values into the water hole, launcher, sun panel and
 * cask parameters. A field whose name doesn't match a reply key is simply left at its default.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The reply of game/info, read with JsonUtility; field names are the server's.
/// </summary>
[Serializable]
public class GameData
{
    /// <summary>
    /// The player's totals; the coin balance shown is total_gold minus used_gold.
    /// </summary>
    public Root root;
    public Config config;
    /// <summary>
    /// Applied to the apples by index, up to the shorter of the two lists.
    /// </summary>
    public List<FruitsItem> fruits;

    [Serializable]
    public class Root
    {
        public long total_gold;
        public long used_gold;
        public int fruit_count;
        public int beg_count;
        public float fruit_price;
        public float sun_count;
        public long water_pool;
        public int sun_gain_used_times;
        public float water_day_count;
        public long water_incr_time;
        /// <summary>
        /// Passed to WaterLauncher as ts_server, together with water_incr_time.
        /// </summary>
        public long ts;
    }

    [Serializable]
    public class Config
    {
        public List<FruitConfigItem> fruit_config;
        public float fruit_grow_time;
        public float fruit_grow_water_count;
        public float fruit_mature_sun_count;
        public float fruit_accelerate_sun_count;
        public float fruit_mature_day_times;
        public float fruit_accelerate_day_times;
        public float fruit_mature_day_free_times;
        public float fruit_accelerate_day_free_times;
        public float fruit_mature_interval;
        public float fruit_accelerate_interval;
        public long fruit_accelerate_duration;
        public float water_consume_interval;
        public float fruit_water_consume_speed;
        public float grass_water_consume_speed;
        public float water_day_capacity;
        public float water_drop_max;
        /// <summary>
        /// Used both as each WaterDrop's capacity and as a WaterLauncher parameter.
        /// </summary>
        public float water_drop_capacity;
        public float water_product_interval;
        public float water_product_speed;
        public int sun_gain_day_times;
        public float sun_fall_interval;
        public float sun_fall_duration;
        public float sun_value;
        /// <summary>
        /// Capacity that each BigSunshine heap is initialised with.
        /// </summary>
        public float sun_heap_max;
    }

    [Serializable]
    public class FruitConfigItem
    {
        public float time;
    }

    [Serializable]
    public class FruitsItem
    {
        public string pos;
        public float grow_time;
    }
}
