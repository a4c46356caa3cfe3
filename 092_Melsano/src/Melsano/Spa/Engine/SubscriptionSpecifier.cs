#nullable enable

using System;

namespace Melsano.Spa.Engine
{
    /// <summary>
    /// This structure is used several times throughout the engine.
    /// </summary>
    public struct SubscriptionSpecifier
    {
        /// <summary>
        /// Gets the <see cref="SubscriptionSpecifier"/> structure corresponding to the database subscription ID (or 'null' for root)
        /// </summary>
        /// <param name="subscriptionId">Database subscription ID or 'null'</param>
        /// <returns><see cref="SubscriptionSpecifier"/> structure corresponding to the given database subscription ID (or root if 'null' was given)</returns>
        public static SubscriptionSpecifier FromDbSubscriptionId(Guid? subscriptionId)
        {
            // A non-null Guid.Empty is not treated as root. It reaches the constructor and throws
            // ArgumentException. Null returns Root, which mirrors DbSubscriptionId returning null
            // for root.
            var subscriptionSpecifier = (subscriptionId != null) ? new SubscriptionSpecifier(subscriptionId.Value) : Root;

            return subscriptionSpecifier;
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="specifier">Database subscription ID</param>
        public SubscriptionSpecifier(Guid specifier)
        {
            // Root itself is built through this constructor, so
            // EngineConstants.SubscriptionSpecifierRoot must differ from Guid.Empty or the type
            // fails to initialize. default(SubscriptionSpecifier) skips this check and carries
            // Guid.Empty, which IsRoot reports as not root.
            if (specifier == Guid.Empty)
            {
                throw new ArgumentException($"Cannot use special value {Guid.Empty}", nameof(specifier));
            }

            // The root GUID is accepted here and yields a specifier equal to Root.
            Specifier = specifier;
        }

        /// <summary>
        /// Gets the subscription specifier
        /// </summary>
        public Guid Specifier { get; private set; }

        /// <summary>
        /// Checks if this is the 'root' specifier
        /// </summary>
        public bool IsRoot => Specifier == EngineConstants.SubscriptionSpecifierRoot;

        /// <summary>
        /// Returns the database subscription ID if normal (i.e., if the specifier is not the root specifier)
        /// </summary>
        /// <exception cref="InvalidOperationException">If the specifier is the root specifier</exception>
        public Guid NormalSubscriptionId
        {
            get
            {
                // Callers that may hold root must check IsRoot first or use DbSubscriptionId.
                if (IsRoot)
                {
                    throw new InvalidOperationException();
                }
                return Specifier;
            }
        }

        /// <summary>
        /// Returns the database subscription ID (or 'null' if it's the root specifier)
        /// </summary>
        public Guid? DbSubscriptionId => !IsRoot ? Specifier : null;

        /// <summary>
        /// Returns a string representation of this specifier
        /// </summary>
        public override string ToString()
        {
            // NormalSubscriptionId cannot throw here because root is handled first.
            return !IsRoot ? NormalSubscriptionId.ToString() : "(root)";
        }

        /// <summary>
        /// Returns a hash code of this specifier
        /// </summary>
        public override int GetHashCode()
        {
            // Hashes the text form. Equal specifiers share Specifier, so they give the same string
            // and therefore the same hash.
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Returns a bool telling if the two given subscription specifiers are equal
        /// </summary>
        /// <param name="a">1st object</param>
        /// <param name="b">2nd object</param>
        public static bool operator == (SubscriptionSpecifier a, SubscriptionSpecifier b)
        {
            return a.Specifier == b.Specifier;
        }

        /// <summary>
        /// Returns a bool telling if the two given subscription specifiers are different
        /// </summary>
        /// <param name="a">1st object</param>
        /// <param name="b">2nd object</param>
        public static bool operator != (SubscriptionSpecifier a, SubscriptionSpecifier b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Returns a bool telling if this specifier is equals to the given object
        /// </summary>
        /// <param name="obj">Other object to compare to</param>
        public override bool Equals(object? obj)
        {
            return (obj is SubscriptionSpecifier) && this == (SubscriptionSpecifier)obj;
        }

        /// <summary>
        /// Returns a bool telling if this specifier is equals to the other given one
        /// </summary>
        /// <param name="other">Other object to compare to</param>
        public bool Equals(SubscriptionSpecifier other)
        {
            return this == other;
        }

        /// <summary>
        /// Static instance of root specifier
        /// </summary>
        public readonly static SubscriptionSpecifier Root = new(EngineConstants.SubscriptionSpecifierRoot);
    }
}
