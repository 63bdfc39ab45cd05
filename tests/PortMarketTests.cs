/*
 * Drives the port town and its market as a player would, reading results from GameManager,
 * MarketSceneManager and the texts of the list entries. NewGameDockedAt builds a new game with a
 * caravel, crew and money, marks Lisbon and Seville as visited and docks by loading PortScene;
 * DockAt is also used alone to move between ports. Entry finds a market row by its localized item
 * name, Price parses the last word of that row's Price text, and Buy clicks the row, types a
 * quantity and presses BuyButton, so goods wait in the cart until CheckoutButton completes the
 * purchase. Stock, intel, haggling and promotions are checked per port, across leaving and
 * re-entering the market.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The port town and its market (area E).</summary>
public class PortMarketTests : TestWorld
{
    /// <summary>
    /// Both properties read the singletons on every use, so they follow the new instances that each
    /// scene load brings.
    /// </summary>
    private static GameManager GM => GameManager.Instance;
    private static MarketSceneManager Market => MarketSceneManager.Instance;

    /// <summary>A new game's global UI, then a caravel with its crew docked at the port, as arriving from the sea.</summary>
    private static void NewGameDockedAt(string port, int money)
    {
        StartHost();
        Do("click newGameButton");
        GM.ownedShips.Add(new ShipInstance(Resources.Load<ShipData>("Data/Ships/CommercialCaravel")));
        GM.currentSailors = 20;
        GM.money = money;
        GM.visitedPorts.AddRange(new[] { "Lisbon", "Seville" }); // no first-visit stories
        DockAt(port);
    }

    private static void DockAt(string port)
    {
        GM.currentPort = port;
        SceneManager.LoadScene("PortScene");
        // A tenth of a second lets the port scene load and start before the next command runs.
        Do("wait 0.1");
    }

    private static string L(string table, string key) => LocalizationSettings.StringDatabase.GetLocalizedString(table, key);

    private static TradeItemData Good(string key) => Resources.Load<TradeItemData>("Data/Goods/" + key);

    /// <summary>
    /// Reads how much of a good the current port's market still has; First throws if that market
    /// does not list the good.
    /// </summary>
    private static int Supply(string key) => Market.GetCurrentMarket().marketItems.First(m => m.item.itemKey == key).supply;

    private static string Text(Transform entry, string child) => entry.Find(child).GetComponent<TMP_Text>().text;

    /// <summary>The market list entry showing that good, as the player sees it.</summary>
    private static Transform Entry(string key) => Market.itemListParent.Cast<Transform>()
        .First(e => Text(e, "Name") == Good(key).itemName.GetLocalizedString());

    /// <summary>The price the market's list shows for that good ("价格 N").</summary>
    private static int Price(string key) => int.Parse(Text(Entry(key), "Price").Split(' ').Last());

    private static void Buy(string key, int quantity)
    {
        // Invoking the row's onClick directly selects the good and brings up the quantity input
        // that Buy then types into.
        Entry(key).GetComponent<Button>().onClick.Invoke();
        Do("type QuantityInput " + quantity, "click BuyButton");
    }

    [Fact]
    public void BuyingTwoGoodsPaysAddsCargoAndKeepsTheStockOnlyForThatPort()
    {
        NewGameDockedAt("Lisbon", 5000);
        Do("click marketButton");
        Buy("Wine", 10);
        Buy("Cork", 20);
        Do("click CheckoutButton");

        // Wine costs 40 and cork 25 each, so checkout leaves 5000 − 400 − 500 = 4100.
        Assert.Equal(5000 - 10 * 40 - 20 * 25, GM.money);
        Assert.Equal(10, GM.GetCargoCount("Wine"));
        Assert.Equal(20, GM.GetCargoCount("Cork"));
        // Both read 30 because wine started at 40 and cork at 50, as the restocked values at the
        // end show: 40 − 10 and 50 − 20.
        Assert.Equal((30, 30), (Supply("Wine"), Supply("Cork")));

        Do("click OutButton", "click marketButton");
        // Leaving and re-entering the market during the same port visit keeps the reduced stock.
        Assert.Equal((30, 30), (Supply("Wine"), Supply("Cork")));

        Do("click OutButton");
        DockAt("Seville");
        Do("click marketButton", "click OutButton");
        DockAt("Lisbon");
        Do("click marketButton");
        // Docking at another port and coming back restores Lisbon's stock to 40 wine and 50 cork.
        Assert.Equal((40, 50), (Supply("Wine"), Supply("Cork")));
    }

    [Fact]
    public void EditingACartLineOpensAtItsQuantityAndConfirmingKeepsIt()
    {
        NewGameDockedAt("Lisbon", 5000);
        Do("click marketButton");
        Buy("Wine", 20);
        Do("click EditButton", "click BuyButton");
        // The cart must still hold a single line, and its Quantity text is still 20 after editing
        // and confirming without changes.
        Assert.Equal("20", Text(Market.cartListParent.Cast<Transform>().Single(), "Quantity"));
    }

    [Fact]
    public void PurchaseBeyondMoneyOrHoldIsRefusedWithItsMessage()
    {
        NewGameDockedAt("Lisbon", 30);
        Do("click marketButton");
        Entry("Wine").GetComponent<Button>().onClick.Invoke();
        // With 30 money not even one wine at 40 can be paid; the wait lets the refusal finish
        // typing before its text is compared.
        Do("wait 3");
        Assert.Equal(L("Market", "Buy_NotEnoughMoney"), DialogueManager.Instance.dialogueText.text);

        GM.money = 5000;
        // 300 salt is added so that the test expects no room left in the hold for wine, while 5000
        // money is enough.
        GM.AddCargo("Salt", 300, 20);
        Do("click OutButton", "click marketButton", "click BuyModeButton");
        Entry("Wine").GetComponent<Button>().onClick.Invoke();
        Do("wait 3");
        Assert.Equal(L("Market", "Buy_CargoFull"), DialogueManager.Instance.dialogueText.text);
        // Do("look") describes the visible UI; the buy button must be absent after the refusal,
        // and no money is spent.
        Assert.DoesNotContain("BuyButton", Do("look"));
        Assert.Equal(5000, GM.money);
    }

    [Fact]
    public void ASuccessfulHaggleLowersEveryCartLine()
    {
        NewGameDockedAt("Lisbon", 5000);
        var undiscounted = new[] { "1600", "1250", "1200" }; // 40 wine, 50 cork, 60 salt at cost
        string[] prices = undiscounted;
        // A haggle can fail, so it is retried up to 20 times until the cart prices differ from the
        // undiscounted set; if every try fails, the final assert fails.
        for (int tries = 0; tries < 20 && prices.SequenceEqual(undiscounted); tries++)
        {
            GM.SaveHaggleRemaining("Lisbon", 3); // a failed haggle spends them all
            // Each try re-enters the market, puts all goods in the cart and haggles once.
            Do("click OutButton", "click marketButton", "click AddAllToCartButton", "click HaggleButton");
            prices = Market.cartListParent.Cast<Transform>().Select(line => Text(line, "Price")).ToArray();
        }
        // Zip pairs each shown line price with its undiscounted price in order, and every line
        // must be strictly lower, so a partial discount fails.
        Assert.All(prices.Zip(undiscounted), p => Assert.True(int.Parse(p.First) < int.Parse(p.Second)));
    }

    [Fact]
    public void SellingThroughTheSellCartPaysItsTotalAndGrantsTradeExperience()
    {
        NewGameDockedAt("Seville", 100);
        GM.AddCargo("Cork", 50, 25);
        Do("click marketButton", "click SellAddAllButton");
        // The expected pay is the sell cart's unit price for cork times the 50 units, read before
        // the sale is confirmed.
        int total = SellCartManager.Instance.GetSellCartItem(Good("Cork")).unitPrice * 50;
        Do("click ConfirmSellButton");

        Assert.Equal(100 + total, GM.money);
        Assert.Equal(0, GM.GetCargoCount("Cork"));
        Assert.True(HeroManager.Instance.tradeExp > 0);
    }

    [Fact]
    public void ACultureSpecificGoodSellsHigherOutsideItsOriginRegions()
    {
        // Whisky comes from northern Europe; wool, which has no origin, is the yardstick in each market.
        NewGameDockedAt("Rotterdam", 100);
        GM.AddCargo("Whisky", 10, 60);
        GM.AddCargo("Wool", 10, 35);
        Do("click marketButton");
        // Dividing by wool's price in the same market cancels that market's general price level,
        // leaving whisky's relative price to compare across ports.
        float atHome = (float)Price("Whisky") / Price("Wool");

        Do("click OutButton");
        DockAt("Lisbon");
        Do("click marketButton");
        float abroad = (float)Price("Whisky") / Price("Wool");
        Assert.InRange(abroad / atHome, 1.4f, 1.6f);   // ×1.5, give or take the rounding of each price
    }

    [Fact]
    public void MarketIntelLoadedWithASaveChangesThePriceUntilItsLastDay()
    {
        // Each call writes a save file straight into SaveFolder and continues from it, so the
        // intel comes in only through loading; the calls differ only in the day.
        int WhiskyPriceInLisbonOn(int day)
        {
            var save = new SaveData { heroId = "GilDeAeolia", currentScene = "MarketScene", currentPort = "Lisbon", lastPortVisited = "Lisbon", year = 1433, month = 1, day = day };
            save.cargoList.Add(new SerializableCargo("Whisky", 10, 600));
            save.lastPortTrendList.Add(new SerializableKeyValue("Lisbon", 100));
            // The intel starts on the save's first day and lasts 3 days at ×2, so day 3 is its
            // last day and day 4 falls just after it.
            save.marketIntelList.Add(new SerializableMarketIntel { itemKey = "Whisky", portKey = "Lisbon", multiplier = 2f, startDateInt = 14330101, durationDays = 3 });
            File.WriteAllText(Path.Combine(SaveFolder, "savegame.json"), JsonUtility.ToJson(save));
            StartHost();
            Do("click continueButton");
            return Price("Whisky");
        }
        // Day 3's price must be exactly twice day 4's price.
        Assert.Equal(2 * WhiskyPriceInLisbonOn(4), WhiskyPriceInLisbonOn(3));
    }

    [Fact]
    public void TheTrendPromotionAppliesOncePerPort()
    {
        NewGameDockedAt("Lisbon", 100);
        GM.LearnSkill("TrendPromotion");
        GM.AddCargo("Cork", 10, 25);
        Do("click marketButton");
        int before = Price("Cork");
        // Using the promotion on this market must raise the cork price shown.
        Do("click PromotionButton", "click PromotionConfirmButton");

        Assert.True(Price("Cork") > before);
        // Once used, the button stays non-interactable in Lisbon even after re-entering the
        // market, while Seville's market offers it again.
        Assert.Contains("PromotionButton (not interactable)", Do("look"));

        Do("click OutButton", "click marketButton");
        Assert.Contains("PromotionButton (not interactable)", Do("look"));

        Do("click OutButton");
        DockAt("Seville");
        Do("click marketButton");
        Assert.DoesNotContain("PromotionButton (not interactable)", Do("look"));
        Assert.Contains("PromotionButton", Do("look"));
    }

    [Fact]
    public void AShipyardSavedInPortStillHidesShipsAboveItsTechLevelAfterContinue()
    {
        NewGameDockedAt("Seville", 100);
        // Saves while docked in Seville, then restarts and continues, so the shipyard's filter
        // must hold for a loaded game as for a new one.
        Do("click saveButton");
        EngineHost.Reset();
        StartHost();
        Do("click continueButton");
        Assert.DoesNotContain(PortShipyardManager.Instance.GetShipsForPort("Seville"), s => s.ship.name == "Carrack");
    }

    [Fact]
    public void BackInPortRefusesWithTooFewSailorsAndWithEnoughOpensTheSupplyPanel()
    {
        NewGameDockedAt("Lisbon", 100);
        GM.currentSailors = 5; // the caravel's 50 need 17 aboard
        Do("click backButton", "wait 3");
        Assert.Equal(L("Dialogs", "NotEnoughSailors"), DialogueManager.Instance.dialogueText.text);
        // Too few sailors must block departure before the supply panel opens; at 20 it opens.
        Assert.Null(Object.FindObjectOfType<SupplyConfirmPanel>());

        GM.currentSailors = 20;
        Do("click backButton");
        Assert.NotNull(Object.FindObjectOfType<SupplyConfirmPanel>());
    }
}
