/*
 * Looks up graffiti pieces in a serialized list by title, material, artist, size, character, crew
 * or input sequence, and works out which inputs may come next in the graffiti game. Each piece's
 * combos value holds its input sequence as decimal digits, with the first input as the leading
 * digit. GetAvailableTargets reads those digits to turn a partial sequence into a bitmask of
 * allowed next inputs, which TargetIsNotAllowed tests. FindBySequence rebuilds that number from a
 * finished sequence to pick the matching unlocked piece.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Reptile
{
    [CreateAssetMenu(fileName = "graffitiArtInfo", menuName = "Reptile/Graffiti Art Info", order = 52)]
    public class GraffitiArtInfo : ScriptableObject
    {
        /// <summary>
        /// Returns the first piece whose title matches exactly, or null if none does. The title
        /// "Swipe" is looked up as "Base", so both names reach the same entry.
        /// </summary>
        public GraffitiArt FindByTitle(string grafTitle)
        {
            if (grafTitle != null && grafTitle.Equals("Swipe"))
            {
                grafTitle = "Base";
            }

            return graffitiArt.Find(delegate (GraffitiArt g)
            {
                return g.title == grafTitle;
            });
        }

        /// <summary>
        /// Matches on the material's name, not the material object, and reads graffitiMaterial.name
        /// on each entry it visits.
        /// </summary>
        public GraffitiArt FindByMaterialName(string matName)
        {
            return graffitiArt.Find(delegate (GraffitiArt g)
            {
                return g.graffitiMaterial.name == matName;
            });
        }

        /// <summary>
        /// Returns every match in list order; the result is an empty list when nothing matches.
        /// </summary>
        public List<GraffitiArt> FindByArtist(string artistName)
        {
            return graffitiArt.FindAll(delegate (GraffitiArt g)
            {
                return g.artistName == artistName;
            });
        }

        public List<GraffitiArt> FindBySize(GraffitiSize size)
        {
            return graffitiArt.FindAll(delegate (GraffitiArt g)
            {
                return g.graffitiSize == size;
            });
        }

        /// <summary>
        /// Tests bit 'target' of the mask. For example, a mask of 2 allows target 1 (2 &amp; 2 is
        /// not 0) and rejects target 0. The int.MaxValue returned by GetAvailableTargets sets bits
        /// 0 to 30, so it allows every target in that range.
        /// </summary>
        public static bool TargetIsNotAllowed(int availableTargets, int target)
        {
            return (availableTargets & (1 << target)) == 0;
        }

        /// <summary>
        /// The digit count of a piece's combos is the size's enum value plus 3. Each unlocked piece
        /// whose leading digits equal the inputs entered so far adds the bit of its next digit to
        /// the mask.
        /// </summary>
        public int GetAvailableTargets(List<GraffitiArt> unlockedGraffitiArt, List<int> targetSequence, GraffitiSize grafSize)
        {
            int availableMask = 0;
            int digitCount = (int)(grafSize + 3);
            int count = targetSequence.Count;

            // No filtering happens for SML pieces or once the sequence is full.
            if (grafSize == GraffitiSize.SML || count == digitCount)
            {
                return int.MaxValue;
            }

            // Trace with digitCount 4, targetSequence [3] and combos 3142: the next digit uses
            // place 10^(4-1-1) = 100, so it is 3142 / 100 % 10 = 1. The single entered digit uses
            // place 10^3 = 1000 and gives 3, which matches, so bit 1 is set and the mask becomes
            // 2.
            for (int i = 0; i < unlockedGraffitiArt.Count; i++)
            {
                int pieceCombos = (int)unlockedGraffitiArt[i].combos;
                int digitPlace = (int)Mathf.Pow(10f, (float)(digitCount - 1 - count));
                int nextDigit = pieceCombos / digitPlace % 10;
                int pieceMatches = 1;
                for (int j = 0; j < count; j++)
                {
                    // Entered input j counted from the end sits at place
                    // 10^(digitCount-1-(count-j-1)), so the first input is compared with the
                    // leading digit.
                    digitPlace = (int)Mathf.Pow(10f, (float)(digitCount - 1 - (count - j - 1)));
                    int enteredDigit = pieceCombos / digitPlace % 10;
                    // Any mismatch with an entered input leaves pieceMatches at 0, so that piece sets no
                    // bit.
                    pieceMatches &= Convert.ToInt32(enteredDigit == targetSequence[count - j - 1]);
                }

                availableMask |= pieceMatches << nextDigit;
            }

            return availableMask;
        }

        /// <summary>
        /// Compares by name, like FindByMaterialName; a null material gives null without searching.
        /// </summary>
        public GraffitiArt FindByMaterial(Material m)
        {
            if (m == null)
            {
                return null;
            }

            foreach (GraffitiArt graffitiArt in graffitiArt)
            {
                if (graffitiArt.graffitiMaterial.name == m.name)
                {
                    return graffitiArt;
                }
            }

            return null;
        }

        /// <summary>
        /// Folds the inputs into a decimal number, first input leading. For example, [3,1,4,2]
        /// gives 3142. The size comes from the input count, so 4 inputs give (GraffitiSize)1.
        /// </summary>
        public GraffitiArt FindBySequence(List<int> graffitiGameHitSequence)
        {
            int sequenceNumber = 0;
            int count = graffitiGameHitSequence.Count;
            for (int i = 0; i < count; i++)
            {
                sequenceNumber += graffitiGameHitSequence[i] * (int)Mathf.Pow(10f, (float)(count - i - 1));
            }

            GraffitiSize size = (GraffitiSize)(count % 4 + 1);

            List<GraffitiArt> sizeArts = FindBySize(size);
            GraffitiArt.Combos seq = (GraffitiArt.Combos)sequenceNumber;
            // A piece must match on size and combos and also be unlocked in the current platform
            // user's save data. If none qualifies, the result is null.
            return sizeArts.Where(x => x.combos == seq && (Core.Instance.Platform.User.GetUnlockableSaveDataFor(x.unlockable).IsUnlocked)).FirstOrDefault();
        }

        /// <summary>
        /// Characters that are not listed keep the "Red" piece looked up before the switch.
        /// </summary>
        public GraffitiArt FindByCharacter(Characters character)
        {
            GraffitiArt graffitiArt = FindByTitle("Red");
            switch (character)
            {
                case Characters.wideKid:
                    graffitiArt = FindByTitle("Mesh");
                    break;
                case Characters.bunGirl:
                    graffitiArt = FindByTitle("Shine");
                    break;
                case Characters.pufferGirl:
                    graffitiArt = FindByTitle("Rise");
                    break;
                case Characters.headMan:
                case Characters.headManNoJetpack:
                    graffitiArt = FindByTitle("Faux");
                    break;
                case Characters.ringdude:
                    graffitiArt = FindByTitle("Coil");
                    break;
                case Characters.dummy:
                    graffitiArt = FindByTitle("Solace");
                    break;
                case Characters.angel:
                    graffitiArt = FindByTitle("Rave");
                    break;
                case Characters.blockGuy:
                    graffitiArt = FindByTitle("Tryce");
                    break;
                case Characters.spaceGirl:
                    graffitiArt = FindByTitle("Bel");
                    break;
                case Characters.girl1:
                    graffitiArt = FindByTitle("Vinyl");
                    break;
                case Characters.legendFace:
                    graffitiArt = FindByTitle("Felix");
                    break;
                case Characters.metalHead:
                case Characters.legendMetalHead:
                    graffitiArt = FindByTitle("Red");
                    break;
                case Characters.frank:
                case Characters.prince:
                    graffitiArt = FindByTitle("‘F’ Is For Family");
                    break;
                case Characters.eightBall:
                case Characters.eightBallBoss:
                    graffitiArt = FindByTitle("8O TUP");
                    break;
                case Characters.medusa:
                    graffitiArt = FindByTitle("Elegant E");
                    break;
                case Characters.boarder:
                    graffitiArt = FindByTitle("DT");
                    break;
                case Characters.dj:
                case Characters.futureGirl:
                    graffitiArt = FindByTitle("Eye-con");
                    break;
                case Characters.jetpackBossPlayer:
                    graffitiArt = FindByTitle("Irene");
                    break;
                case Characters.oldheadPlayer:
                    graffitiArt = FindByTitle("Boombap");
                    break;
                case Characters.skate:
                    graffitiArt = FindByTitle("Jay");
                    break;
                case Characters.robot:
                    graffitiArt = FindByTitle("Base");
                    break;
            }
            return graffitiArt;
        }

        /// <summary>
        /// Builds the crew's material name from a prefix and the size's enum name. PLAYERS and
        /// ROGUE share one prefix and add a trailing "0".
        /// </summary>
        public GraffitiArt FindCrewArt(Crew crew, GraffitiSize size)
        {
            string materialName = "";
            if (crew == Crew.FRANKS)
            {
                materialName = "franksGraf_" + size.ToString();
            }
            else if (crew == Crew.ROBOTS)
            {
                materialName = "DOTEXEGraf_" + size.ToString();
            }
            else if (crew == Crew.MEDUSAS)
            {
                materialName = "EclipseGraf_" + size.ToString();
            }
            else if (crew == Crew.PLAYERS || crew == Crew.ROGUE)
            {
                materialName = "playersGraf_" + size.ToString() + "0";
            }
            else if (crew == Crew.SAMURAIS)
            {
                materialName = "DevilTheoryGraf_" + size.ToString();
            }
            else if (crew == Crew.FUTURES)
            {
                materialName = "FUTURISMGraf_" + size.ToString();
            }
            return FindByMaterialName(materialName);
        }

        /// <summary>
        /// Every lookup searches this list in order, so when entries share a key, the Find-based
        /// methods return the earliest one.
        /// </summary>
        [SerializeField]
        public List<GraffitiArt> graffitiArt;
    }
}
