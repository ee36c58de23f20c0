/*
 * Exception for an outfit index a character does not have; like NoModelException, it passes no
 * message to the base class, so only ToString reports the index and character.
 */
using System;

namespace Reptile
{
    public class NoOutfitException : Exception
    {
        private Characters character = Characters.NONE;
        private int outfitIndex = -1;

        public NoOutfitException(Characters character, int outfitIndex)
        {
            this.character = character;
            this.outfitIndex = outfitIndex;
        }

        public override string ToString()
        {
            return "Could not set outfit with id: '" + this.outfitIndex.ToString() + "' because there is no outfit with this id yet for character: '" + this.character.ToString() + "'\n" + this.StackTrace;
        }
    }
}
