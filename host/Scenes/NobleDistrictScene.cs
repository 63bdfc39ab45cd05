/*
 * Lays out the noble district: NobleDistrictSceneManager on the Canvas with its background, an
 * empty NobleList container and the out button, plus a NobleCard prefab built on each Build.
 */
using UnityEngine;

namespace GameHost
{
    /// <summary>NobleDistrictScene (area C): the district's background, the card list, the NobleCard prefab and the way out.</summary>
    public static class NobleDistrictScene
    {
        public static void Build()
        {
            var canvas = Make.Canvas();
            var manager = canvas.gameObject.AddComponent<NobleDistrictSceneManager>();
            manager.backgroundImage = Make.Image("Background", canvas);
            manager.nobleListParent = Make.Obj("NobleList", canvas).transform;
            manager.outButton = Make.Button("outButton", canvas);

            // The card prefab stores its name text and portrait on NobleCard and reaches the
            // manager only through nobleCardPrefab.
            var card = EngineHost.CreatePrefab("NobleCard");
            var nobleCard = card.AddComponent<NobleCard>();
            nobleCard.nameText = Make.Text("NameText", card.transform);
            nobleCard.portraitImage = Make.Image("Portrait", card.transform);
            manager.nobleCardPrefab = card;
        }
    }
}
