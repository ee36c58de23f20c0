using Reptile;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// What the player prefab holds for painting: the graffiti game, as the game looks it up (its
    /// UI camera, the target groups per size, the graffiti and close-up cameras, the line prefab and
    /// blank sprites), and the slash and finish effects.
    /// </summary>
    public static class GraffitiGamePrefab
    {
        /// <summary>How far the outer targets lie from the centre one.</summary>
        private const float Radius = 2f;

        public static void Build(Player player)
        {
            player.graffitiGamePrefab = Engine.CreatePrefab(() =>
            {
                GraffitiGame game = new GameObject("GraffitiGame").AddComponent<GraffitiGame>();
                Camera ui = Child("UICamera", game.transform).AddComponent<Camera>();
                ui.orthographic = true;
                ui.transform.localPosition = Vector3.back * 10f;
                Transform groups = Child("Targets", game.transform).transform;
                for (GraffitiSize size = GraffitiSize.S; size <= GraffitiSize.XL; size++)
                {
                    Targets(size, groups);
                }
                Child("GraffitiCamera", game.transform).AddComponent<Camera>();
                Child("CloseUpCamera", game.transform).AddComponent<Camera>();
                game.LinePrefab = Engine.CreatePrefab(() =>
                {
                    LineRenderer line = new GameObject("Line").AddComponent<LineRenderer>();
                    line.sharedMaterial = Art.Blank<Material>("Line");
                    return line.gameObject;
                });
                // The sprites, the background circle and the targets' pulse.
                Serialized.Fill(game);
                return game.gameObject;
            });
            player.visualEffectsPrefabs.graffitiSlash = Effect("graffitiSlash");
            player.visualEffectsPrefabs.graffitiFinishEffect = Effect("graffitiFinishEffect");
            player.visualEffectsPrefabs.graffitiFinishLargeEffect = Effect("graffitiFinishLargeEffect");
        }

        /// <summary>
        /// A size's group (hidden until its game starts), its place the size's value: target 0 in the
        /// centre, one more target round it, clockwise from the top, for each stroke of the size's
        /// pieces. A target's first child flies in; it holds the target's sprite, background and ring.
        /// </summary>
        private static void Targets(GraffitiSize size, Transform groups)
        {
            GameObject group = Child(size.ToString(), groups);
            int strokes = (int)size + 3;
            for (int i = 0; i <= strokes; i++)
            {
                GameObject target = Child("Target" + i, group.transform);
                target.transform.localPosition = i == 0 ? Vector3.zero : Quaternion.Euler(0f, 0f, -360f * (i - 1) / strokes) * Vector3.up * Radius;
                Transform visual = Child("Visual", target.transform).transform;
                foreach (string part in new[] { "TargetSprite", "BackgroundSprite", "Ring" })
                {
                    Child(part, visual).AddComponent<SpriteRenderer>().sprite = Art.Blank<Sprite>(part);
                }
            }
            group.SetActive(false);
        }

        private static GameObject Child(string name, Transform parent)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent, false);
            return child;
        }

        private static GameObject Effect(string name)
        {
            return Engine.CreatePrefab(() => new GameObject(name).AddComponent<GraffitiEffect>().gameObject);
        }
    }
}
