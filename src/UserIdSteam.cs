/*
 * Wraps a Steam account ID and persona name as a user identity. It always reports itself valid,
 * and equality compares only the account ID against the other identity's Identifier.
 */
using Steamworks;
using System;

namespace Reptile
{
    public class UserIdSteam : IUserId, IEquatable<IUserId>
    {
        /// <inheritdoc/>
        public object Identifier 
        {
            get
            {
                return userId;
            }
        }

        /// <inheritdoc/>
        public string UserName
        {
            get
            {
                return userName;
            }
        }

        /// <inheritdoc/>
        public bool IsValid
        {
            get { return true; }
        }

        private AccountID_t userId;
        private string userName = string.Empty;

        public UserIdSteam(AccountID_t userId, string userName)
        {
            this.userId = userId;
            this.userName = userName;
        }

        /// <inheritdoc/>
        public bool Equals(IUserId other)
        {
            // The user name plays no part. The other side's Identifier arrives boxed as an object,
            // so only an equal AccountID_t matches.
            return userId.Equals(other.Identifier);
        }
    }
}
