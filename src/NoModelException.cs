/*
 * Exception for a character with no model; the base message stays default, so only ToString names
 * the character.
 */
using System;

namespace Reptile
{
    public class NoModelException : Exception
    {
        private Characters character = Characters.NONE;

        public NoModelException(Characters character)
        {
            this.character = character;
        }

        public override string ToString()
        {
            return "Could not find character model for character: " + this.character.ToString() + "\n" + this.StackTrace;
        }
    }
}
