/*
 * Account data models. UserBase carries only names, and User adds emails, roles, balance,
 * location, identifier and privileges. UserBalance and UserBalancePurse keep amounts as strings,
 * not numbers. Privileges nests a Printing object whose WebUpload value is also a string.
 * User.UserUri never returns null: it falls back from its own value to Location and then to an
 * empty string.
 */
using System.Collections.Generic;
using TelvaRio.Adaptor;

namespace TelvaRio.Adaptor.Model
{
    public class UserBase
    {
        #region Public Properties

        public string DisplayName { get; set; }
        public string FirstNames { get; set; }
        public string LastName { get; set; }
        public string Alias { get; set; }

        #endregion
    }

    public class User : UserBase
    {
        #region Filed

        string _userUri;
        #endregion

        #region Public Properties
        public IList<string> EmailAddresser { get; set; }
        public UserBalance Balance { get; set; }
        public IList<string> Roles { get; set; }
        /// <summary>
        /// Example: with UserUri unset and Location "abc", the getter returns "abc". With both null
        /// or empty, it returns "". Setting UserUri to "" turns the fallback back on.
        /// </summary>
        public string UserUri
        {
            get
            {
                if (string.IsNullOrEmpty(_userUri))
                {
                    if (string.IsNullOrEmpty(Location))
                    {
                        return string.Empty;
                    }
                    return Location;
                }
                return _userUri;
            }
            set
            {
                _userUri = value;
            }
        }

        public string Location { get; set; }
        public string Identifier { get; set; }
        public Privileges Privileges { get; set; }
        #endregion
    }

    public class UserBalance
    {
        #region Public Properties

        public string Amount { get; set; }
        /// <summary>
        /// Purses is an IEnumerable, so it may be lazy or null; check for null before enumerating.
        /// </summary>
        public IEnumerable<UserBalancePurse> Purses { get; set; }

        #endregion
    }

    public class UserBalancePurse
    {
        #region Public Properties

        public string Name { get; set; }
        public string Amount { get; set; }

        #endregion
    }

    public class Privileges
    {
        #region Public Properties

        public Printing Printing { get; set; }
        #endregion
    }

    public class Printing
    {
        #region Public Properties

        public string WebUpload { get; set; }

        #endregion
    }
}
