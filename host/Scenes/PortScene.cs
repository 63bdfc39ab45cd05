/*
 * Lays out the port: PortSceneManager on the Canvas, its background and four info texts, five
 * captioned buttons with no listeners added here, and a supply confirm panel prefab.
 */
using UnityEngine;

namespace GameHost
{
    /// <summary>PortScene: the port's texts, the four feature buttons, Back, and the supply panel prefab Back opens (area E).</summary>
    public static class PortScene
    {

        public static void Build()
        {
            var canvas = Make.Canvas();
            var port = canvas.gameObject.AddComponent<PortSceneManager>();
            port.backgroundImage = Make.Image("Background", canvas);
            port.portNameText = Make.Text("PortName", canvas);
            port.prosperityText = Make.Text("Prosperity", canvas);
            port.descriptionText = Make.Text("Description", canvas);
            port.coordinatesText = Make.Text("Coordinates", canvas);
            port.marketButton = Make.LabelButton("marketButton", canvas, "市场");
            port.shipyardButton = Make.LabelButton("shipyardButton", canvas, "船厂");
            port.tavernButton = Make.LabelButton("tavernButton", canvas, "酒馆");
            port.nobleDistrictButton = Make.LabelButton("nobleDistrictButton", canvas, "贵族区");
            port.backButton = Make.LabelButton("backButton", canvas, "出航");
            // The panel layout comes from SeaScene.SupplyConfirmPanel rather than being built
            // here, so the port and sea scenes use the same builder.
            port.supplyConfirmPrefab = SeaScene.SupplyConfirmPanel();
        }

    }
}
