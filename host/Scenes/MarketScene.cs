/*
 * Lays out the market: a Canvas with MarketSceneManager and SellCartManager, the buy cart panel
 * and the sell cart panel, then hands both managers their entry and dialog prefabs. The prefabs
 * live in static fields and are made by MakePrefabs only on the first Build; later loads reuse the
 * same objects. The trade dialogs' children are found by name rather than stored in fields, so
 * those names must stay as written.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace GameHost
{
    /// <summary>MarketScene with its dialogs and entry prefabs (area E).</summary>
    public static class MarketScene
    {
        /// <summary>
        /// Shared across every Build; itemEntry doubles as the flag that the whole set exists.
        /// </summary>
        private static GameObject itemEntry, cartItem, buyDialog, sellDialog, promotionDialog, categoryButton;

        public static void Build()
        {
            var canvas = Make.Canvas();
            var market = Make.Add<MarketSceneManager>("MarketSceneManager", canvas);
            var sell = Make.Add<SellCartManager>("SellCartManager", canvas);
            market.sellCartManager = sell;
            market.backgroundImage = Make.Image("Background", canvas);
            // Refers to the "SoldOut" entry of the "Market" localization table.
            market.msgSoldOut = new LocalizedString("Market", "SoldOut");
            market.moneyText = Make.Text("MoneyText", canvas);
            market.cargoText = Make.Text("CargoText", canvas);
            market.trendText = Make.Text("TrendText", canvas);
            market.itemListParent = Make.Add<RectTransform>("ItemList", canvas);
            market.buyModeButton = Make.Button("BuyModeButton", canvas);
            market.sellModeButton = Make.Button("SellModeButton", canvas);
            market.outButton = Make.Button("OutButton", canvas);
            market.promotionButton = Make.Button("PromotionButton", canvas);

            var cart = Make.Obj("CartPanel", canvas).transform;
            market.cartListParent = Make.Add<RectTransform>("CartList", cart);
            market.cartTotalPriceText = Make.Text("CartTotalText", cart);
            market.cartCargoText = Make.Text("CartCargoText", cart);
            // The captions are empty, but the Label child exists, as Make.LabelButton provides for
            // code that reads a button's caption.
            market.haggleButton = Make.LabelButton("HaggleButton", cart, "");
            market.expandProcurementButton = Make.LabelButton("ExpandProcurementButton", cart, "");
            market.addAllToCartButton = Make.Button("AddAllToCartButton", cart);
            // Object and field names differ here: buyAllButton is the object "CheckoutButton" and
            // cancelCartButton is "ClearCartButton", and click commands use the object names.
            market.buyAllButton = Make.Button("CheckoutButton", cart);
            market.cancelCartButton = Make.Button("ClearCartButton", cart);

            var sellCart = Make.Obj("SellCartPanel", canvas).transform;
            sell.sellCartListParent = Make.Add<RectTransform>("SellCartList", sellCart);
            sell.sellCartTotalText = Make.Text("SellCartTotalText", sellCart);
            sell.sellCartProfitText = Make.Text("SellCartProfitText", sellCart);
            sell.sellCartCargoText = Make.Text("SellCartCargoText", sellCart);
            // Named apart from the buy cart's AddAllToCartButton, so each can be clicked by name
            // without a #n suffix.
            sell.addAllToCartButton = Make.Button("SellAddAllButton", sellCart);
            sell.confirmSellButton = Make.Button("ConfirmSellButton", sellCart);
            sell.clearCartButton = Make.Button("ClearSellCartButton", sellCart);

            // Checking itemEntry alone relies on MakePrefabs setting all six fields in one pass,
            // which it does.
            if (itemEntry == null) MakePrefabs();
            market.itemEntryPrefab = itemEntry;
            market.cartItemPrefab = cartItem;
            sell.sellCartItemPrefab = cartItem;
            market.buyDialogPrefab = buyDialog;
            market.sellDialogPrefab = sellDialog;
            market.promotionDialogPrefab = promotionDialog;
        }

        private static void MakePrefabs()
        {
            itemEntry = EngineHost.CreatePrefab("ItemEntry");
            itemEntry.AddComponent<Button>();
            itemEntry.AddComponent<CanvasGroup>();
            Make.Text("Name", itemEntry.transform);
            Make.Text("Price", itemEntry.transform);
            Make.Text("Supply", itemEntry.transform);
            Make.Image("Icon", itemEntry.transform);
            // The entry's texts, icon and sell-cart button are children held in no field; the root
            // carries only the Button and CanvasGroup.
            Make.Button("AddToSellCartButton", itemEntry.transform);

            // 买入车与卖出车的条目同形
            cartItem = EngineHost.CreatePrefab("CartItem");
            foreach (var name in new[] { "Name", "Quantity", "Price", "Profit" }) Make.Text(name, cartItem.transform);
            Make.Button("RemoveButton", cartItem.transform);
            Make.Button("EditButton", cartItem.transform);

            // Both dialogs share TradeDialog's layout and differ only in their action button
            // names.
            buyDialog = TradeDialog("BuyDialog", "BuyButton", "BuyAllButton");
            sellDialog = TradeDialog("SellDialog", "SellButton", "SellAllButton");
            // The sell dialog gets two more text children added to the returned root after the
            // shared layout is built.
            Make.Text("GainText", sellDialog.transform);
            Make.Text("ProfitText", sellDialog.transform);

            // Built before the promotion dialog so it can be assigned as categoryButtonPrefab
            // below.
            categoryButton = EngineHost.CreatePrefab("CategoryButton");
            categoryButton.AddComponent<Button>();
            Make.Text("Label", categoryButton.transform);

            promotionDialog = EngineHost.CreatePrefab("PromotionDialog");
            promotionDialog.AddComponent<RectTransform>();
            var dialog = promotionDialog.AddComponent<PromotionDialog>();
            // Unlike the trade dialogs, this title text is set here.
            dialog.titleText = Make.Text("Title", promotionDialog.transform, "推广");
            dialog.categoryListParent = Make.Add<RectTransform>("CategoryList", promotionDialog.transform);
            dialog.categoryButtonPrefab = categoryButton;
            dialog.confirmButton = Make.Button("PromotionConfirmButton", promotionDialog.transform);
            dialog.cancelButton = Make.Button("PromotionCancelButton", promotionDialog.transform);
        }

        /// <summary>The buy or sell quantity dialog with the children ShowTradeDialog finds by name.</summary>
        private static GameObject TradeDialog(string name, string actionButton, string allButton)
        {
            var root = EngineHost.CreatePrefab(name);
            root.AddComponent<RectTransform>();
            // Four texts, the quantity input and three buttons; "BuyDialog", for example, gets
            // BuyButton and BuyAllButton beside CancelButton.
            foreach (var text in new[] { "Title", "Desc", "CategoryText", "HintText" }) Make.Text(text, root.transform);
            Make.Add<TMP_InputField>("QuantityInput", root.transform);
            Make.Button(actionButton, root.transform);
            Make.Button(allButton, root.transform);
            Make.Button("CancelButton", root.transform);
            return root;
        }
    }
}
