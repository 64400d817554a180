using EduUtils.Visual;
using Games.cap1.cap1game2;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The egg-sorting game's scene (cap1game2) as its fields ask: eggs in a row, each an intact and two
    /// broken looks, a two-digit number and a selection border; the even and the odd hen above them;
    /// a lives display and a stars effect prefab.
    /// </summary>
    public static class EggScene
    {
        public static EggNumberSorterGame Build(int eggCount, int toAsk, int lifes)
        {
            var eggs = new ClickableEgg[eggCount];
            for (var i = 0; i < eggCount; i++)
            {
                var egg = Scene.Box("Egg " + i, null, 2.5f * i - 2.5f * (eggCount - 1) / 2, 0, 2, 2);
                var border = Scene.Obj("Border", egg.transform);
                eggs[i] = Scene.Add<ClickableEgg>(egg,
                    "sequence", Scene.Seq("Look", egg.transform, "intact", "broken1", "broken2"),
                    "numberDisplay", Scene.Digits("Number", egg.transform),
                    "border", border);
            }

            var hens = new[]
            {
                Hen("Even hen", -4, ClickableHen.NumberType.EVEN),
                Hen("Odd hen", 4, ClickableHen.NumberType.ODD),
            };

            return Scene.Add<EggNumberSorterGame>(Scene.Obj("Game"),
                "lifeHUD", Scene.Lives(lifes),
                "starsFX", Scene.Effect(),
                "eggs", eggs,
                "hens", hens,
                "toAsk", toAsk);
        }

        private static ClickableHen Hen(string name, float x, ClickableHen.NumberType type)
        {
            var hen = Scene.Box(name, null, x, 5, 3, 3);
            return Scene.Add<ClickableHen>(hen,
                "henSequence", Scene.Seq("Look", hen.transform, "idle", "cackle", "upset"),
                "jumpTransform", Scene.Obj("Nest", hen.transform, 0, -1).transform,
                "numberType", type);
        }
    }
}
