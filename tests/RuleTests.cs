/*
 * Checks the game's reward, speed-up, water-hole and helper rules from end to end. Each test
 * drives the running scene through the GameTest helpers: Run advances time, Click presses, and
 * Shown, Text and Sprite read the UI. Post changes the player directly on the server, so the game
 * only learns of the change on its next request. That is how the tests reach states such as
 * used-up ad counts or fruit that is no longer ripe. Root reads the server's player record, so a
 * grant or a refusal is checked where it is stored and not only on screen.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class RuleTests : GameTest
{
    /// <summary>
    /// Ui and Acc are prefixes that take a child name appended; Drop is the first water drop and
    /// Sun is the spawned sunshine object.
    /// </summary>
    const string Ui = "GameCtrl/collectUI/", Acc = "GameCtrl/accelerateSunUI/", Drop = "GameMain/waterDrop0", Sun = "GameMain/sunshinePrefab(Clone)";
    static readonly HttpClient Http = new HttpClient();

    /// <summary>Changes the player behind the game's back, through the server's own routes.</summary>
    JsonNode Post(string route, string body = "{}")
    {
        var reply = Http.PostAsync(MySentManager.GetInstance().serverUrl + route, new StringContent(body)).Result;
        return JsonNode.Parse(reply.Content.ReadAsStringAsync().Result)["data"];
    }

    /// <summary>
    /// Reads data.root from game/info and casts the chosen field to long; a missing field throws.
    /// </summary>
    long Root(string field) => (long)Post("game/info")["root"][field];

    /// <summary>
    /// True only when the scene reports the click landing on this exact path, so a hidden or
    /// disabled button gives false.
    /// </summary>
    bool Clickable(string path) => scene.Click(path) == "clicked " + path;

    [Theory]
    [InlineData(0, "今日剩余3次")]
    [InlineData(2, "今日剩余1次")]
    public void RateLayoutShowsFreeAndCloseAfterDelayAndCloseKeepsDrop(int adsUsed, string timesLeft)
    {
        // Each call spends one ad collect on the server with count 0: none spent leaves 3 times,
        // two spent leaves 1.
        for (int i = 0; i < adsUsed; i++) Post("game/water/collect", "{\"count\":0,\"is_ad\":true}");
        // 5.5 s lets a drop appear; 1.4 s after the click the dialog is open but still inside its
        // delay, and 0.2 s more passes that delay.
        Run(5.5f);
        Click(Drop);
        Run(1.4f);
        Assert.Equal(timesLeft, Text(Ui + "textTimes"));
        Assert.Equal("spRates1", Sprite(Ui + "imgRate"));
        Assert.True(Shown(Ui + "btnRewardAd") && !Shown(Ui + "singleRate"));
        Assert.False(Shown(Ui + "btnRewardFree") || Shown(Ui + "btnClose"));
        Run(0.2f);
        Assert.True(Shown(Ui + "btnRewardFree") && Shown(Ui + "btnClose"));
        Click(Ui + "btnClose");
        Assert.False(Shown("GameCtrl/collectUI"));
        // After closing, the drop is still there with its 1 and the pool stays at 20000, so
        // closing grants nothing.
        Assert.Equal("1", Text(Drop + "/numText"));
        Assert.True(Shown(Drop));
        Assert.Equal(20000, Root("water_pool"));
    }

    [Fact]
    public void DirectLayoutEnablesReceiveAfterDelayAndGrantsWithoutAd()
    {
        // Spending all three ad collects switches the dialog to the direct layout with a single
        // rate.
        for (int i = 0; i < 3; i++) Post("game/water/collect", "{\"count\":0,\"is_ad\":true}");
        Run(5.5f);
        Click(Drop);
        Run(1.4f);
        Assert.True(Shown(Ui + "singleRate") && !Shown(Ui + "multiRate"));
        Assert.False(Shown(Ui + "textTimes") || Shown(Ui + "btnRewardFree") || Shown(Ui + "btnClose"));
        Assert.False(Clickable(Ui + "btnRewardAd"));
        Run(0.2f);
        Assert.True(Shown(Ui + "btnClose"));
        // The pool still reaches 21000 although the next ad would fail, so this button grants
        // without playing an ad.
        AdSdk.RewardedVideo.FailNext = true; // an ad played here would fail
        Click(Ui + "btnRewardAd");
        Assert.False(Shown("GameCtrl/collectUI"));
        Assert.Equal(21000, Root("water_pool"));
    }

    [Fact]
    public void SunCatchLayoutIsAdOnlyWithCloseAfterDelayAndGrantsSingle()
    {
        // Sunshine needs 10.5 s to spawn; this layout never offers a free button, only the ad and
        // a delayed close.
        Run(10.5f);
        Click(Sun);
        Run(1.4f);
        Assert.Equal("spRates0", Sprite(Ui + "imgRate"));
        Assert.False(Shown(Ui + "textTimes") || Shown(Ui + "btnRewardFree") || Shown(Ui + "btnClose") || Shown(Ui + "singleRate"));
        Run(0.2f);
        Assert.True(Shown(Ui + "btnClose"));
        Assert.False(Shown(Ui + "btnRewardFree"));
        Click(Ui + "btnRewardAd");
        Assert.False(Shown("GameCtrl/collectUI"));
        Assert.Equal(105, Root("sun_count"));
    }

    [Fact]
    public void SunCatchPastDayLimitIsRefusedThenToasted()
    {
        Run(10.5f);
        Click(Sun);
        Run(0.1f);
        // Five gains of 5 posted while the dialog is open use up the day's limit, so the click is
        // refused: the dialog stays, the local count syncs to 5 and the server holds 125.
        for (int i = 0; i < 5; i++) Post("game/sun/gain", "{\"count\":5}");
        Click(Ui + "btnRewardAd");
        Run(0.2f);
        Assert.True(Shown("GameCtrl/collectUI"));
        Assert.Equal(5, GameMain.GetInstance().GetGameData().root.sun_gain_used_times);
        Assert.Equal(125, Root("sun_count"));
        Run(1.5f);
        Click(Ui + "btnClose");
        // Another sunshine after 8.5 s only raises the limit toast and opens no dialog.
        Run(8.5f);
        Click(Sun);
        Run(0.1f);
        Assert.Equal("拦截已达上限，请明日再试。", Toast);
        Assert.False(Shown("GameCtrl/collectUI"));
    }

    [Fact]
    public void SpeedUpInCooldownCountsDownAndShortOfWaterToasts()
    {
        // Uses the mature speed-up on the server, which starts its cooldown, then sells apples 5
        // and 6 so the game's local state is stale.
        Post("game/fruit/accelerate", "{\"pos\":\"fruit_mature\"}");
        Post("game/fruit/gainsell", "{\"pos\":\"5\"}");
        Post("game/fruit/gainsell", "{\"pos\":\"6\"}");
        Click("GameMain/appleArray5"); // no longer ripe on the server: the game reloads
        Run(0.1f);
        Assert.Equal("appleSArray0", Sprite("GameMain/appleArray5"));
        Click("GameMain/accelerateSunBtn");
        Run(1.1f);
        string first = Text(Acc + "btnInfo1Text");
        Assert.Matches(@"^00:00:5\d$", first);
        Assert.False(Clickable(Acc + "ripeNowBtn"));
        Run(1f);
        // The seconds sit from index 6 of "00:00:5x" and must drop by exactly one after a second.
        Assert.Equal(int.Parse(first.Substring(6)) - 1, int.Parse(Text(Acc + "btnInfo1Text").Substring(6)));
        long pool = Root("water_pool");
        Click(Acc + "add4HBtn"); // needs 2 x 3000, the pool holds about 4942
        Assert.Equal("水滴不足,无法加速.", Toast);
        // An unchanged pool shows the refusal happens before any server spend.
        Assert.Equal(pool, Root("water_pool"));
    }

    [Fact]
    public void SpeedUpUsesSpentGreyTheButtonAndShortOfSunToasts()
    {
        Post("game/fruit/accelerate", "{\"pos\":\"fruit_accelerate\"}");
        // Three mature uses, each after a 60.5 s wait that outlasts the cooldown, exhaust them;
        // the single accelerate use leaves 4 and the server reports 1 used.
        for (int i = 0; i < 3; i++)
        {
            Run(i == 0 ? 0f : 60.5f);
            Post("game/fruit/accelerate", "{\"pos\":\"fruit_mature\"}");
        }
        Click("GameMain/accelerateSunBtn");
        Run(0.1f);
        Assert.Equal("今日次数已用完", Text(Acc + "btnInfo1Text"));
        Assert.Equal("btnGreyBGS", Sprite(Acc + "ripeNowBtn"));
        Assert.False(Clickable(Acc + "ripeNowBtn"));
        Assert.Equal("今日剩余4次", Text(Acc + "btnInfo2Text"));
        Click(Acc + "add4HBtn");
        Assert.Equal("阳光不足,无法加速.", Toast);
        Assert.Equal(1, (long)Post("game/fruit/accelerate/info")["fruit_accelerate_used_times"]);
    }

    [Fact]
    public void FailedAdToastsAndGrantsNothing()
    {
        Run(5.5f);
        Click(Drop);
        AdSdk.RewardedVideo.FailNext = true;
        Click(Ui + "btnRewardAd");
        // The failure toast needs 0.6 s; the dialog and drop stay and the pool is untouched.
        Run(0.6f);
        Assert.Equal("视频播放失败", Toast);
        Assert.True(Shown("GameCtrl/collectUI") && Shown(Drop));
        Assert.Equal(20000, Root("water_pool"));
    }

    [Fact]
    public void ConstantFormats()
    {
        // Water is divided by 1000: 1500 gives 1.5 and 12 gives 0.01.
        Assert.Equal("1.5", Constant.WaterNumFormat(1500));
        Assert.Equal("20", Constant.WaterNumFormat(20000));
        Assert.Equal("0.01", Constant.WaterNumFormat(12));
        // 3725 s is 1 h 2 min 5 s; hours do not wrap at 24, and negative input shows zeros.
        Assert.Equal("01:02:05", Constant.FormatTime(3725));
        Assert.Equal("25:00:00", Constant.FormatTime(90000));
        Assert.Equal("00:00:00", Constant.FormatTime(-3));
        Assert.Equal("999", Constant.ConvertToKMG(999, 2));
        // 1239 with 2 decimals gives 1.23K, cut and not rounded up.
        Assert.Equal("1.23K", Constant.ConvertToKMG(1239, 2));
        Assert.Equal("1.5M", Constant.ConvertToKMG(1500000, 2));
        Assert.Equal("2G", Constant.ConvertToKMG(2000000000, 1));
        Color c = Constant.HexToColor("824517");
        // Each hex pair is divided by 255, and alpha is 1.
        Assert.Equal((0x82 / 255f, 0x45 / 255f, 0x17 / 255f, 1f), (c.r, c.g, c.b, c.a));
        // The string is Unix seconds, converted to local time.
        Assert.Equal(System.DateTimeOffset.FromUnixTimeSeconds(86400).LocalDateTime, Constant.TimeStampToDateTime("86400"));
        Assert.True(Constant.IsNumber("12.5") && !Constant.IsNumber("12a"));
        Assert.True(Constant.IsNullStr("") && Constant.IsNullStr(null) && !Constant.IsNullStr(" "));
    }

    [Fact]
    public void CountDownTicksWholeSecondsLeftAndStopsOnCancel()
    {
        var full = new List<float>();
        var cut = new List<float>();
        var a = new GameObject("a");
        var b = new GameObject("b");
        // The callback gets whole seconds left once a second, so 3 s gives 2, 1, 0; cancelling b's
        // tween at 1.1 s leaves only 2.
        Constant.CountDownTimer(a, 3f, full.Add);
        Constant.CountDownTimer(b, 3f, cut.Add);
        Run(1.1f);
        LeanTween.cancel(b);
        Run(3f);
        Assert.Equal(new float[] { 2, 1, 0 }, full);
        Assert.Equal(new float[] { 2 }, cut);
    }

    [Fact]
    public void RequestSplitsDataErrorCodeAndNoReply()
    {
        var got = new List<string>();
        // The success callback records whether data has a root; the error callback records the
        // code and the message.
        System.Action<string, string> ask = (url, body) => RequestUtils.Request(url, body == null ? null : new JSONObject(body),
            d => got.Add("data " + (d["root"] != null)), (code, msg) => got.Add(code + " " + msg));
        ask("game/info", null);
        ask("game/fruit/gain", "{\"pos\":\"1\"}");
        // With the server stopped, the third request fails with code -1 and a non-empty message.
        server.Stop();
        ask("game/info", null);
        Assert.Equal("data True", got[0]);
        Assert.Equal("1 苹果还未成熟", got[1]);
        Assert.StartsWith("-1 ", got[2]);
        Assert.True(got[2].Length > 4);
    }

    [Fact]
    public void WaterHoleTipsTimeIsPoolTimesIntervalOverConsumption()
    {
        Assert.Equal("appleSArray3", Sprite("GameMain/appleArray4")); // 5 apples unripe at start
        Click("GameMain/waterHole");
        Assert.True(Shown("GameMain/waterHole/waterHoleTips"));
        Assert.Equal("剩余水滴：20", Text("GameMain/waterHole/waterHoleTips/waterNumText"));
        Assert.Equal("可供生长时长：00:13:53", Text("GameMain/waterHole/waterHoleTips/timeText")); // 20000 x 5 / (5x20 + 2x10)
        // After 6 s one unripe apple fewer drinks and the pool falls by 100: 19900 x 5 / 100 = 995
        // s, which shows as 00:16:35.
        Run(6f);
        Assert.Equal("appleSArray4", Sprite("GameMain/appleArray4"));
        Assert.Equal("可供生长时长：00:16:35", Text("GameMain/waterHole/waterHoleTips/timeText")); // 19900 x 5 / (4x20 + 2x10)
    }
}
