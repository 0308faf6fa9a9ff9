/*
 * Plays the orchard game's jobs as a player past the tutorial, one test per job, and the tutorial
 * itself as a player at its first step. Each test starts from the server's fresh state (1000
 * coins, 2 apples in baskets, 20 water in the hole, as Start checks), clicks scene paths, steps
 * time with Run and reads back texts, sprites and visibility. Effects are checked by searching
 * EffectsManager for floating texts and cloned prefabs, and prices are recomputed from the local
 * hour.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// One test per job of JOBS.md (a player who finished the tutorial; the tutorial below).
public class JobTests : GameTest
{
    /// <summary>
    /// The panel prefixes end in a slash so a child name can be appended; Sun is the falling
    /// sunlight's clone under GameMain.
    /// </summary>
    const string Accel = "GameCtrl/accelerateSunUI/", Collect = "GameCtrl/collectUI/", Pick = "GameCtrl/appleCollectUI/",
        Mkt = "GameCtrl/fruitMarketUI/", Cask = "GameCtrl/caskUI/", Sun = "GameMain/sunshinePrefab(Clone)";

    /// <summary>
    /// Apple price for the current hour, cycling 5 to 8: at 14:00 it is 5 + 14 % 4 = 7.
    /// </summary>
    static int Price => 5 + DateTime.Now.Hour % 4;

    /// <summary>
    /// True when any Text under EffectsManager shows exactly the string, such as "+7" for a coin
    /// gain.
    /// </summary>
    bool Floating(string text) => Find("EffectsManager").GetComponentsInChildren<Text>().Any(t => t.text == text);

    /// <summary>
    /// Uses scene.Find rather than Find, so a missing effect gives false instead of failing the
    /// test.
    /// </summary>
    bool Flying(string prefab) => scene.Find("EffectsManager/" + prefab + "(Clone)") != null;

    bool Bubble(string text) => Find("GameMain").GetComponentsInChildren<BubbleTips>().Any(b => b.infoText.text == text);

    /// <summary>
    /// The 0.1 s run lets the opened panel fill its texts before they are read.
    /// </summary>
    void Open(string button) { Click(button); Run(0.1f); }

    [Fact]
    public void Start()
    {
        bool turntable = false;
        // Registered before the run so the turntable load event is caught whenever it fires.
        EventBus.GetInstance().AddListener(EventDef.LOAD_TURNTABLE_DATA_SUCCESS, _ => turntable = true);
        // Long enough for three drops, one per 5 s as WaterIsMade shows, and the first sunshine
        // heap of 5.
        Run(17f);
        // the player restarts the game: stored drops and heaps come back
        string url = Find("MySentManager").GetComponent<MySentManager>().serverUrl;
        // The server keeps running, so rebuilding on its address acts as a restart that reloads
        // stored drops and heaps.
        Engine.Reset();
        scene = Scene.Build(url);
        Run(0.1f);
        Assert.True(turntable);
        Assert.Contains("谢谢参与", TurntableDataManager.GetInstance().GetTurntableData()["items"].ToString());
        // Apples 0 and 1 are at stage 0, the rest at stages 1 to 4; the ripe apple 5 carries the
        // first light prefab.
        string[] stages = { "0", "0", "1", "2", "3", "4" };
        for (int i = 0; i < 6; i++) Assert.Equal("appleSArray" + stages[i], Sprite("GameMain/appleArray" + i));
        Assert.True(Shown("GameMain/appleArray5/bigAppleLight1Prefab(Clone)"));
        // Drops fill waterDrop0 up to 5 before waterDrop1 appears, so three drops leave the second
        // slot hidden.
        Assert.Equal("3", Text("GameMain/waterDrop0/numText"));
        Assert.False(Shown("GameMain/waterDrop1"));
        Assert.Equal("5", Text("GameMain/bigSunshineArray0/numText"));
        Assert.Equal("20", Text("GameMain/waterHole/numText"));
        Assert.Equal("1000", Text("GameMain/coinBar/textNum"));
        Assert.Equal("2", Text("GameMain/appleBar/textNum"));
        Assert.True(Shown("GameMain/redDotAccelerateSun"));
        // The default help step of 10 keeps the tutorial panel hidden.
        Assert.False(Shown("HelpUI/helpInfoPanel"));
    }

    [Fact]
    public void ApplesGrow()
    {
        // Clicking an unripe apple shows its time bar instead of the pick panel.
        Click("GameMain/appleArray1");
        Run(1f);
        Assert.True(Shown("GameMain/appleArray1/timeBar"));
        // the server's clock may have passed one more second at the login
        Assert.Matches(new Regex("^00:45:(10|09)后成熟$"), Text("GameMain/appleArray1/timeBar/timeText"));
        // The bar is the fraction of the hour already grown: 45:09 left is 891 s of 3600, about
        // 0.2475, inside the window.
        Assert.InRange(Find("GameMain/appleArray1/timeBar/progressBar").GetComponent<Slider>().value, 890.5f / 3600, 892.5f / 3600);
        Run(1.1f);
        // The bar hides again about two seconds after the click.
        Assert.False(Shown("GameMain/appleArray1/timeBar"));
        Assert.Equal("appleSArray0", Sprite("GameMain/appleArray1"));
        // Baseline so the later check proves a sound played on the stage change.
        int sounds = Find("AudioCtrl/audioSource").GetComponent<AudioSource>().playedCount;
        // Waits at most 200 frames (10 s), stopping as soon as apple 1 leaves stage 0.
        for (int i = 0; i < 200 && Sprite("GameMain/appleArray1") == "appleSArray0"; i++) Run(0.05f);
        Assert.Equal("appleSArray1", Sprite("GameMain/appleArray1"));
        Assert.True(Flying("appleChangeEffectPrefab"));
        Assert.True(Find("AudioCtrl/audioSource").GetComponent<AudioSource>().playedCount > sounds);
        // Apple 4, at stage 3 when the game loaded, also ripens during the wait and gets the
        // second light prefab.
        Assert.Equal("appleSArray4", Sprite("GameMain/appleArray4"));
        Assert.True(Shown("GameMain/appleArray4/bigAppleLight2Prefab(Clone)"));
    }

    [Fact]
    public void HarvestAndSell()
    {
        // Apple 5 is ripe at load, so clicking it opens the pick panel.
        Open("GameMain/appleArray5");
        Assert.Equal("x 1", Text(Pick + "appleNumText"));
        Assert.Equal("当前价格：" + Price + "金币", Text(Pick + "sellInfo"));
        Assert.Equal("木筐剩余：3个", Text(Pick + "caskInfo"));
        Click(Pick + "sellBtn");
        Assert.False(Shown("GameCtrl/appleCollectUI"));
        Assert.True(Flying("coinPrefab"));
        Assert.Equal("appleSArray0", Sprite("GameMain/appleArray5"));
        // transform.Find is used directly because the light prefab is expected to be gone.
        Assert.Null(Find("GameMain/appleArray5").transform.Find("bigAppleLight1Prefab(Clone)"));
        Run(1f);
        // The coin gain floats up after about a second and reaches the coin bar by 1.6 s.
        Assert.True(Floating("+" + Price));
        Run(0.6f);
        Assert.Equal((1000 + Price).ToString(), Text("GameMain/coinBar/textNum"));
    }

    [Fact]
    public void HarvestIntoBasket()
    {
        // Ripening all apples first makes apples 0 to 2 pickable too.
        Open("GameMain/accelerateSunBtn");
        Click(Accel + "ripeNowBtn");
        Run(1f);
        Open("GameMain/appleArray5");
        Click(Pick + "caskBtn");
        Assert.True(Flying("applePrefab"));
        Run(1.6f);
        // The picked apple lands in the basket bar, 2 to 3, once its flight ends.
        Assert.Equal("3", Text("GameMain/appleBar/textNum"));
        Assert.Equal("appleSArray0", Sprite("GameMain/appleArray5"));
        // Apples 0 and 1 take the last two of the three baskets, so apple 2's panel shows none
        // left.
        for (int i = 0; i < 2; i++)
        {
            Open("GameMain/appleArray" + i);
            Click(Pick + "caskBtn");
        }
        Open("GameMain/appleArray2");
        Assert.Equal("木筐剩余：0个", Text(Pick + "caskInfo"));
        Click(Pick + "caskBtn");
        // With no baskets left the pick is refused with a toast and the panel stays open; the bar
        // ends at 2 + 3 = 5.
        Assert.Equal("木筐不足", Toast);
        Assert.True(Shown("GameCtrl/appleCollectUI"));
        Run(3f);
        Assert.Equal("5", Text("GameMain/appleBar/textNum"));
    }

    [Fact]
    public void WaterIsMade()
    {
        // The first drop appears after 5 s.
        Run(5.1f);
        Assert.Equal("1", Text("GameMain/waterDrop0/numText"));
        Assert.False(Shown("GameMain/waterDrop1"));
        // By about 81 s all three slots hold 5, fifteen drops, and the full-water bubble shows.
        Run(76f);
        for (int i = 0; i < 3; i++) Assert.Equal("5", Text("GameMain/waterDrop" + i + "/numText"));
        Assert.True(Bubble("水滴已满\n请及时领取"));
        Open("GameMain/waterDrop0");
        // Opening the collect panel removes the full bubble.
        Assert.False(Bubble("水滴已满\n请及时领取"));
        Run(1.5f);
        Click(Collect + "btnRewardFree");
        Run(5.5f);
        // Collecting frees room, so production resumes and slot 0 shows a new drop 5 s later.
        Assert.Equal("1", Text("GameMain/waterDrop0/numText"));
    }

    [Fact]
    public void CollectADrop()
    {
        Run(5.1f);
        Open("GameMain/waterDrop0");
        // One drop, three collects left today, and rate sprite 1.
        Assert.Equal("x 1", Text(Collect + "textCollectNum"));
        Assert.Equal("今日剩余3次", Text(Collect + "textTimes"));
        Assert.Equal("spRates1", Sprite(Collect + "imgRate"));
        // Both buttons stay hidden for the first 1.5 s after the panel opens.
        Assert.False(Shown(Collect + "btnRewardFree") || Shown(Collect + "btnClose"));
        Run(1.5f);
        Assert.True(Shown(Collect + "btnRewardFree") && Shown(Collect + "btnClose"));
        Click(Collect + "btnClose");
        Assert.False(Shown("GameCtrl/collectUI"));
        // Closing without collecting leaves the drop in place.
        Assert.Equal("1", Text("GameMain/waterDrop0/numText"));
        Open("GameMain/waterDrop0");
        Run(1.5f);
        Click(Collect + "btnRewardFree");
        Assert.False(Shown("GameMain/waterDrop0"));
        Assert.True(Flying("waterDropPrefab"));
        Run(1f);
        // A free collect adds the drop to the hole, 20 to 21, after its flight.
        Assert.Equal("21", Text("GameMain/waterHole/numText"));
        // Another 4.5 s brings the next drop on the 5 s cadence.
        Run(4.5f);
        Open("GameMain/waterDrop0");
        Click(Collect + "btnRewardAd");
        Run(1f);
        // The ad collect pays double: one drop takes the hole from 21 to 23.
        Assert.Equal("23", Text("GameMain/waterHole/numText"));
    }

    [Fact]
    public void TheWaterHole()
    {
        Open("GameMain/accelerateSunBtn");
        Click(Accel + "ripeNowBtn");
        Run(1f);
        // Selling all six sets every apple back to stage 0 to grow again while drawing water from
        // the hole.
        for (int i = 0; i < 6; i++)
        {
            Open("GameMain/appleArray" + i);
            Click(Pick + "sellBtn");
        }
        Run(7.5f);
        Assert.True(Floating("-0.14"));
        Assert.Equal("WaterHoleSArray2", Sprite("GameMain/waterHole"));
        Click("GameMain/waterHole");
        Assert.True(Shown("GameMain/waterHole/waterHoleTips"));
        Assert.Equal("剩余水滴：" + Text("GameMain/waterHole/numText"), Text("GameMain/waterHole/waterHoleTips/waterNumText"));
        // The tips pair the hole's drop count with how long the apples can still grow on it.
        Assert.Equal("可供生长时长：00:02:51", Text("GameMain/waterHole/waterHoleTips/timeText"));
        Run(3.1f);
        Assert.False(Shown("GameMain/waterHole/waterHoleTips"));
        // 180 s outlasts the 2:51 shown, so the hole runs dry, its sprite drops a level and growth
        // stops.
        Run(180f);
        Assert.Equal("WaterHoleSArray1", Sprite("GameMain/waterHole"));
        Assert.True(Shown("GameMain/waterHole/infoText"));
        Assert.Contains("水滴不足已停止生长！", Text("GameMain/waterHole/infoText"));
        Click("GameMain/appleArray0");
        // A stopped apple answers a click with the not-enough-water toast rather than its time
        // bar.
        Assert.Equal("水量不足，苹果已停止生长！", Toast);
    }

    [Fact]
    public void CatchFallingSunlight()
    {
        // A falling sunlight appears by 12 s, with a hand hint while catches remain.
        Run(12f);
        Assert.True(Shown(Sun + "/hand"));
        Click(Sun);
        Assert.Equal("x 5", Text(Collect + "textCollectNum"));
        Assert.Equal("spRates0", Sprite(Collect + "imgRate"));
        // Caught sunlight offers only the ad button: no free collect and no daily count.
        Assert.False(Shown(Collect + "btnRewardFree") || Shown(Collect + "textTimes"));
        Click(Collect + "btnRewardAd");
        Assert.False(Shown("GameCtrl/collectUI"));
        Assert.True(Flying("sunPrefab"));
        Run(5.5f);
        // The caught sunlight never lands, so no heap forms; the refused catch later in this test
        // lands as a heap of 5.
        Assert.False(Shown("GameMain/bigSunshineArray0"));
        Open("GameMain/accelerateSunBtn");
        // Sunlight goes from 100 to 105; the ad here pays single rate, as spRates0 shows.
        Assert.Equal("105", Text(Accel + "sunNumText"));
        Click(Accel + "closeBtn");
        // Four more catches, 11 s apart, make five in all.
        for (int i = 0; i < 4; i++)
        {
            Run(11f);
            Click(Sun);
            Click(Collect + "btnRewardAd");
        }
        Run(11f);
        // After five catches the hand is gone and a sixth click gives the daily-limit toast.
        Assert.False(Shown(Sun + "/hand"));
        Click(Sun);
        Assert.Equal("拦截已达上限，请明日再试。", Toast);
        Run(7f);
        Assert.Equal("5", Text("GameMain/bigSunshineArray0/numText"));
        Run(120f);
        // Uncollected heaps keep stacking until the third slot holds 20 and the full-sunlight
        // bubble shows.
        Assert.Equal("20", Text("GameMain/bigSunshineArray2/numText"));
        Assert.True(Bubble("阳光已满\n请及时领取"));
    }

    [Fact]
    public void CollectAHeap()
    {
        // The first heap has formed by 17.5 s.
        Run(17.5f);
        Open("GameMain/bigSunshineArray0");
        Assert.Equal("x 5", Text(Collect + "textCollectNum"));
        Assert.Equal("今日剩余3次", Text(Collect + "textTimes"));
        Run(1.5f);
        Assert.True(Shown(Collect + "btnRewardFree"));
        Click(Collect + "btnRewardAd");
        Assert.False(Shown("GameMain/bigSunshineArray0"));
        // Two more ad collects, each after 18 s for a new heap, use up the three counted for
        // today.
        for (int i = 0; i < 2; i++)
        {
            Run(18f);
            Open("GameMain/bigSunshineArray0");
            Click(Collect + "btnRewardAd");
        }
        Run(18f);
        Open("GameMain/bigSunshineArray0");
        // With today's count used, the panel shows the single rate and the ad button is disabled
        // at first.
        Assert.True(Shown(Collect + "singleRate"));
        Assert.False(Find(Collect + "btnRewardAd").GetComponent<Button>().interactable);
        Run(1.5f);
        // Click asserts success, so the button accepts the click after 1.5 s.
        Click(Collect + "btnRewardAd");
        Run(1f);
        Open("GameMain/accelerateSunBtn");
        // Three double ad collects of 10 plus one single collect of 5 give 100 + 35 = 135.
        Assert.Equal("135", Text(Accel + "sunNumText"));
    }

    [Fact]
    public void SpeedUp()
    {
        Open("GameMain/accelerateSunBtn");
        Assert.Equal("100", Text(Accel + "sunNumText"));
        Assert.Equal("20", Text(Accel + "waterNumText"));
        Assert.Equal("-30", Text(Accel + "subSunNum1Text"));
        Assert.Equal("-10", Text(Accel + "subSunNum2Text"));
        Assert.Equal("0.5", Text(Accel + "add4HBtnNumText"));
        Assert.Equal("今日剩余3次", Text(Accel + "btnInfo1Text"));
        Assert.Equal("今日剩余5次", Text(Accel + "btnInfo2Text"));
        Assert.Equal("每个苹果需消耗6水滴，苹果自然成熟需要1小时", Text(Accel + "bottomInfoBarText"));
        Assert.False(Shown(Accel + "ripeNowBtn/playImage"));
        // Add-4-hours closes the panel and moves apple 0 from stage 0 to stage 2.
        Click(Accel + "add4HBtn");
        Assert.False(Shown("GameCtrl/accelerateSunUI"));
        Run(1f);
        Assert.Equal("appleSArray2", Sprite("GameMain/appleArray0"));
        Open("GameMain/accelerateSunBtn");
        Click(Accel + "ripeNowBtn");
        Run(1f);
        // Ripe-now brings all six apples to the final stage.
        for (int i = 0; i < 6; i++) Assert.Equal("appleSArray4", Sprite("GameMain/appleArray" + i));
        Open("GameMain/accelerateSunBtn");
        Run(1f);
        // Both boosts were paid in sunlight: 100 − 30 − 10 = 60.
        Assert.Equal("60", Text(Accel + "sunNumText"));
        // Once used, the ripe-now caption becomes a countdown under a minute, the button is
        // disabled and its play image shows.
        Assert.Matches(new Regex("^00:00:5[0-9]$"), Text(Accel + "btnInfo1Text"));
        Assert.False(Find(Accel + "ripeNowBtn").GetComponent<Button>().interactable);
        Assert.True(Shown(Accel + "ripeNowBtn/playImage"));
        Click(Accel + "closeBtn");
        Assert.False(Shown("GameCtrl/accelerateSunUI"));
    }

    [Fact]
    public void Baskets()
    {
        Open("GameMain/caskBtn");
        Assert.Equal("木筐剩余:3个", Text(Cask + "caskNumText"));
        Assert.Equal("苹果剩余:2个", Text(Cask + "appleNumText"));
        // The sell total is both apples at the hour's price, 2 × 7 = 14 at 14:00.
        Assert.Equal($"当前售价:{Price}金币/个，出售可得{2 * Price}金币", Text(Cask + "coinText"));
        Assert.Equal("caskImageSArray1", Sprite(Cask + "caskImage"));
        Click(Cask + "goSellBtn");
        // Go-sell swaps the basket panel for the market.
        Assert.True(Shown("GameCtrl/fruitMarketUI") && !Shown("GameCtrl/caskUI"));
    }

    [Fact]
    public void Market()
    {
        Open("GameMain/caskBtn");
        Open(Cask + "goSellBtn");
        // Read once, so every hour label below follows from it.
        int hour = DateTime.Now.Hour;
        Assert.Equal("1000", Text(Mkt + "coinNumText"));
        Assert.Equal("2个", Text(Mkt + "appleNumText"));
        Assert.Equal($"<color=#ff4343><size=60>{Price}</size></color>金币1个", Text(Mkt + "priceNumText"));
        Assert.Equal($"出售全部苹果可获得<color=#ff4343>{2 * Price}</color>金币", Text(Mkt + "priceNumInfoText"));
        Assert.Equal("近7天最高单价：<color=#ff4343>8金币</color>", Text(Mkt + "max_avg_priceText"));
        Assert.Equal("当前", Text(Mkt + "pricelArray0/timeText"));
        Assert.Equal(Price.ToString(), Text(Mkt + "pricelArray0/pricelText"));
        // The next hour's price is hidden until revealed.
        Assert.Equal((hour + 1) % 24 + "时", Text(Mkt + "pricelArray1/timeText"));
        Assert.Equal("?", Text(Mkt + "pricelArray1/pricelText"));
        // After rightBtn, slot 3 is four hours ahead.
        Click(Mkt + "rightBtn");
        Assert.Equal((hour + 4) % 24 + "时", Text(Mkt + "pricelArray3/timeText"));
        Click(Mkt + "leftBtn");
        Assert.Equal("当前", Text(Mkt + "pricelArray3/timeText"));
        // After leftBtn the current hour sits in slot 3 and slot 0 is three hours back: at 02:00,
        // (2 + 21) % 24 = 23.
        Assert.Equal((hour + 21) % 24 + "时", Text(Mkt + "pricelArray0/timeText"));
        Click(Mkt + "showPriceBtn");
        Assert.Equal("价格已显示", Toast);
        // Revealed with the same formula one hour on: at 14:00, 5 + 15 % 4 = 8.
        Assert.Equal((5 + (hour + 1) % 4).ToString(), Text(Mkt + "pricelArray1/pricelText"));
        Assert.False(Find(Mkt + "showPriceBtn").GetComponent<Button>().interactable);
        Click(Mkt + "sellAllBtn");
        // Selling both apples empties two baskets, so 3 becomes 5.
        Assert.Equal("木筐剩余：5", Toast);
        Run(0.5f);
        // The coin count animates: changed by 0.5 s and final by 1.5 s.
        Assert.NotEqual("1000", Text(Mkt + "coinNumText"));
        Run(1f);
        Assert.Equal((1000 + 2 * Price).ToString(), Text(Mkt + "coinNumText"));
        Assert.Equal("0个", Text(Mkt + "appleNumText"));
        Assert.Equal((1000 + 2 * Price).ToString(), Text("GameMain/coinBar/textNum"));
        Click(Mkt + "sellAllBtn");
        // Nothing left to sell gives the no-apples toast.
        Assert.Equal("暂无苹果出售", Toast);
    }

    [Fact]
    public void DeleteTheAccount()
    {
        // Selling one apple first leaves a change for the deletion to undo.
        Open("GameMain/appleArray5");
        Click(Pick + "sellBtn");
        Run(3f);
        Open("GameMain/accountCancellationBtn");
        Click("GameCtrl/accountCancellationUI/closeBtn");
        Assert.False(Shown("GameCtrl/accountCancellationUI"));
        Click("GameMain/accountCancellationBtn");
        Click("GameCtrl/accountCancellationUI/closeBigBtn");
        // Both the close button and the big close dismiss the panel without deleting.
        Assert.False(Shown("GameCtrl/accountCancellationUI"));
        Click("GameMain/accountCancellationBtn");
        Click("GameCtrl/accountCancellationUI/accountCancellationBtn");
        Assert.Equal("账号已注销", Toast);
        Run(0.1f);
        Assert.Equal("1000", Text("GameMain/coinBar/textNum"));
        // Deletion brings back the fresh state: 1000 coins and apple 5 ripe again.
        Assert.Equal("appleSArray4", Sprite("GameMain/appleArray5"));
        Click("GameCtrl/accountCancellationUI/accountCancellationBtn");
        // A second attempt is refused because the player is now a guest.
        Assert.Equal("游客，不能注销账号", Toast);
    }

    [Fact]
    public void Focus()
    {
        Open("GameMain/accelerateSunBtn");
        string cost = Text(Accel + "subWaterNum1Text");
        // Thirty seconds of frames alone leave the open panel's water cost unchanged.
        Run(30f);
        Assert.Equal(cost, Text(Accel + "subWaterNum1Text"));
        // Regaining focus reloads the data, so the shown cost changes.
        Engine.SendToAll("OnApplicationFocus", true);
        string reloaded = Text(Accel + "subWaterNum1Text");
        Assert.NotEqual(cost, reloaded);
        Click(Accel + "closeBtn");
        Click("GameMain/accelerateSunBtn");
        // Reopening the panel keeps the reloaded cost.
        Assert.Equal(reloaded, Text(Accel + "subWaterNum1Text"));
    }
}

/// <summary>
/// Starts at help step 1, so the tutorial panel shows from its first page.
/// </summary>
public class TutorialJobTests : GameTest
{
    const string Panel = "HelpUI/helpInfoPanel/";

    public TutorialJobTests() : base(1) { }

    /// <summary>
    /// Checks the page title, clicks the given path, then lets the next page come up.
    /// </summary>
    void Step(string title, string click, float run = 0.1f)
    {
        Assert.Equal(title, Text(Panel + "titleText"));
        Click(click);
        Run(run);
    }

    [Fact]
    public void Tutorial()
    {
        Assert.Equal("点击继续", Text(Panel + "clickText"));
        // The hole shows no number until the tutorial is done.
        Assert.Equal("", Text("GameMain/waterHole/numText"));
        Step("欢迎来到果园", Panel + "nextBtn");
        // The first page fills drop slot 0 with 5 and points the hand at it.
        Assert.Equal("5", Text("GameMain/waterDrop0/numText"));
        Assert.True(Shown("HelpUI/hand"));
        Assert.False(Shown(Panel + "clickText"));
        Step("收集水滴", "GameMain/waterDrop0", 1f);
        Assert.Equal("5", Text("GameMain/bigSunshineArray0/numText"));
        Step("收集阳光", "GameMain/bigSunshineArray0", 1f);
        Step("加速成熟", Panel + "nextBtn");
        // The speed-up page ripens apple 0 for the picking pages.
        Assert.Equal("appleSArray4", Sprite("GameMain/appleArray0"));
        Step("立即成熟", Panel + "nextBtn");
        Step("采摘苹果", "GameMain/appleArray0");
        Assert.True(Shown("GameCtrl/appleCollectUI"));
        Step("出售苹果", "GameCtrl/appleCollectUI/sellBtn");
        Assert.False(Shown("GameCtrl/appleCollectUI"));
        Step("收获金币", Panel + "nextBtn");
        Step("水果市场", Panel + "nextBtn");
        Assert.False(Shown("HelpUI/helpInfoPanel"));
        // After the last page the panel hides, the hole shows 20 and drops start on the 5 s
        // cadence.
        Assert.Equal("20", Text("GameMain/waterHole/numText"));
        Run(5.1f);
        Assert.Equal("1", Text("GameMain/waterDrop0/numText"));
    }
}
