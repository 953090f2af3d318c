/*
 * Stand-in for the third-party licensing library SeriousBit.Licensing, which no registry serves.
 * It holds only the members that Licensing calls. It is a licence check that stays in force: it
 * accepts no key and holds no key data, so IsValid is false for every key and the two getters
 * throw, which Licensing catches.
 */
using System;

namespace SeriousBit.Licensing
{
    /// <summary>
    /// Stand-in des Seriennummern-Managers, der keinen Key annimmt.
    /// </summary>
    public class SerialsManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SerialsManager"/> class.
        /// </summary>
        /// <param name="companyName">der Firmenname.</param>
        /// <param name="verificationKey">der Prüfschlüssel.</param>
        public SerialsManager(string companyName, string verificationKey)
        {
        }

        /// <summary>
        /// Gets or sets den öffentlichen Schlüssel.
        /// </summary>
        public string PublicKey { get; set; }

        /// <summary>
        /// Prüft den Key.
        /// </summary>
        /// <param name="key">der Key.</param>
        /// <returns>immer false.</returns>
        public bool IsValid(string key) => false;

        /// <summary>
        /// Hat der Key ein Ablaufdatum.
        /// </summary>
        /// <param name="key">der Key.</param>
        /// <returns>immer false.</returns>
        public bool HasExpirationDate(string key) => false;

        /// <summary>
        /// gibt Ablaufdatum.
        /// </summary>
        /// <param name="key">der Key.</param>
        /// <returns>nie, der Stand-in hält keine Key-Daten.</returns>
        public DateTime GetExpirationDate(string key) => throw new InvalidOperationException("Der Key enthält kein Ablaufdatum.");

        /// <summary>
        /// Hat der Key ein Informationsfeld.
        /// </summary>
        /// <param name="key">der Key.</param>
        /// <returns>immer false.</returns>
        public bool HasInfoField(string key) => false;

        /// <summary>
        /// gibt Informationsfeld.
        /// </summary>
        /// <param name="key">der Key.</param>
        /// <returns>nie, der Stand-in hält keine Key-Daten.</returns>
        public string GetInfo(string key) => throw new InvalidOperationException("Der Key enthält kein Informationsfeld.");
    }
}
