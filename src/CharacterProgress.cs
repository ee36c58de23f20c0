/*
 * Holds one character's save state: whether it is unlocked, its outfit, its movement style and the
 * skin for that style. Reading and writing use a versioned binary record. The character
 * constructor sets the starting values: girl1, metalHead, blockGuy and spaceGirl start unlocked,
 * and each listed character except headManNoJetpack gets a default movement style. The
 * parameterless constructor leaves every field at its default, ready to be filled by Read.
 */
using System.IO;

namespace Reptile
{
    public class CharacterProgress : ISaveable
    {
        /// <summary>
        /// Written at the head of every record; Read keeps whatever version it finds in the version
        /// field and does not compare it with this constant.
        /// </summary>
        const int CHARACTER_PROGRESS_VERSION = 1;

        public int                   version;
        public Characters            character;
        public bool                  unlocked;
        public int                   outfit;
        public MoveStyle             moveStyle;
        public int                   moveStyleSkin;

        /// <summary>
        /// All fields stay at their defaults, so unlocked is false and outfit and skin are 0.
        /// </summary>
        public CharacterProgress()
        {
        }

        public CharacterProgress(Characters setCharacter)
        {
            character = setCharacter;
        
            // Fields a case does not set keep their defaults: unlocked stays false, and outfit and
            // skin stay 0. headManNoJetpack and any character not listed also keep the default
            // moveStyle.
            switch(character)
        	{
        		case Characters.girl1:
                    unlocked = true;
                    moveStyle = MoveStyle.SKATEBOARD;
                    break;
        		case Characters.frank:
                    moveStyle = MoveStyle.BMX;
                    break;
        		case Characters.ringdude:
                    moveStyle = MoveStyle.BMX;
                    break;
        		case Characters.metalHead:
                    unlocked = true;
                    moveStyle = MoveStyle.SKATEBOARD;
                    break;
        		case Characters.blockGuy:
                    unlocked = true;
                    moveStyle = MoveStyle.BMX;
                    break;
        		case Characters.spaceGirl:
                    unlocked = true;
                    moveStyle = MoveStyle.INLINE;
                    break;
        		case Characters.angel:
                    moveStyle = MoveStyle.BMX;
                    break;
        		case Characters.eightBall:
                    moveStyle = MoveStyle.SKATEBOARD;
                    break;
        		case Characters.dummy:
                    moveStyle = MoveStyle.INLINE;
                    break;
        		case Characters.dj:
                    moveStyle = MoveStyle.SKATEBOARD;
                    break;
        		case Characters.medusa:
                    moveStyle = MoveStyle.INLINE;
                    break;
        		case Characters.boarder:
                    moveStyle = MoveStyle.SKATEBOARD;
                    break;
        		case Characters.headMan:
                    moveStyle = MoveStyle.INLINE;
                    break;
        		case Characters.prince:
                    moveStyle = MoveStyle.SKATEBOARD;
                    break;
                case Characters.wideKid:
                    moveStyle = MoveStyle.INLINE;
                    break;
                case Characters.pufferGirl:
                    moveStyle = MoveStyle.INLINE;
                    break;
                case Characters.bunGirl:
                    moveStyle = MoveStyle.BMX;
                    break;
                case Characters.oldheadPlayer:
                    moveStyle = MoveStyle.SKATEBOARD;
                    break;
                case Characters.robot:
                    moveStyle = MoveStyle.SKATEBOARD;
                    break;
                case Characters.skate:
                    moveStyle = MoveStyle.INLINE;
                    break;
                case Characters.futureGirl:
                    moveStyle = MoveStyle.SKATEBOARD;
                    break;
                case Characters.jetpackBossPlayer:
                    moveStyle = MoveStyle.SKATEBOARD;
                    break;
                case Characters.legendFace:
                    moveStyle = MoveStyle.SKATEBOARD;
                    break;
                case Characters.legendMetalHead:
                    moveStyle = MoveStyle.SKATEBOARD;
                    break;
                case Characters.eightBallBoss:
                    moveStyle = MoveStyle.SKATEBOARD;
                    break;
                case Characters.headManNoJetpack:
                    break;
            }
        }
        
        public void Write(BinaryWriter writer)
        {
            writer.Write(CHARACTER_PROGRESS_VERSION);

            // The character is stored by enum name, not number, so reordering the Characters enum
            // keeps old records readable as long as the names stay the same.
            writer.Write(character.ToString());
            writer.Write(unlocked);
            writer.Write(outfit);
            // Move style is stored as its numeric value, so unlike the character it depends on the
            // order of the MoveStyle enum.
            writer.Write((int) moveStyle);
            writer.Write(moveStyleSkin);
        }

        public void Read(BinaryReader reader)
        {
            version = reader.ReadInt32();

            // Every non-negative version reads the same layout; a negative one reads nothing after
            // the version and leaves the fields unchanged.
            if (version >= 0)
            {
                // If the stored name no longer parses, TryParse gives the default Characters
                // value, and the failed result is not checked.
                System.Enum.TryParse(reader.ReadString(), out Characters characterData);
                character = characterData;
                unlocked = reader.ReadBoolean();
                outfit = reader.ReadInt32();

                moveStyle = (MoveStyle) reader.ReadInt32();
                moveStyleSkin = reader.ReadInt32();
            }
        }
    }
}
