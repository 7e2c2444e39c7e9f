/*
 * Subscriber record exchanged with the service, along with helpers that compare, match and clean
 * records. Normalize trims each text field and cuts it to its limit, dropping null entries from
 * lists. GetComparisonExpression builds a predicate that finds a record's counterpart by SystemId
 * and/or Email. Equals then decides whether the matched pair differ in the listed fields. Both
 * take field names as plain strings, and any name a method does not test is ignored.
 */
using Daldavex.Messaging.Synchronizer.Core.Utilities;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;

namespace Daldavex.Messaging.Synchronizer.Core.Models
{
    public class Subscriber
    {
        /// <summary>
        /// Normalize does not copy Id, so a normalized copy has Id 0.
        /// </summary>
        [Ignore]
        public int Id { get; set; }

        /// <summary>
        /// Has no StringLength attribute, but Normalize still cuts it to 128 characters.
        /// </summary>
        public string SystemId { get; set; }

        /// <summary>
        /// Also left out by Normalize, so it becomes 0, which equals SubscriptionMethods.Manual.
        /// </summary>
        [Ignore]
        public short SubscriptionMethod { get; set; }

        [StringLength(50)]
        public string Name { get; set; }

        [StringLength(256)]
        public string Email { get; set; }

        /// <summary>
        /// Normalize trims before cutting, so " usa" becomes "us".
        /// </summary>
        [StringLength(2)]
        public string CountryCode { get; set; }

        [StringLength(20)]
        public string PhoneNumber { get; set; }

        [StringLength(50)]
        public string Area { get; set; }

        [StringLength(100)]
        public string JobTitle { get; set; }

        public override string ToString() => $"SystemId:{this.SystemId} | {this.Name} | {this.Email} | {this.PhoneNumber} | {this.JobTitle} | {this.Area} | {this.CountryCode}";

        /// <summary>
        /// Starts from an always-true predicate and ANDs one test per listed key, reading the
        /// captured subscriber's fields when it is evaluated. An empty list, or one naming neither
        /// key, matches every record. The SystemId test uses string ==, so two null SystemIds
        /// match.
        /// </summary>
        public static Expression<Func<Subscriber, bool>> GetComparisonExpression(Subscriber subscriber, List<string> comparisonFields)
        {
            var predicate = PredicateBuilder.True<Subscriber>();

            if (comparisonFields.Contains("SystemId"))
            {
                predicate = predicate.And(s => s.SystemId == subscriber.SystemId);
            }

            if (comparisonFields.Contains("Email"))
            {
                // Email matching ignores case here, but Equals compares Email case-sensitively. A
                // null Email counts as empty, as in Equals.
                predicate = predicate.And(s => (s.Email ?? "").ToLower() == (subscriber.Email ?? "").ToLower());
            }

            return predicate;
        }

        /// <summary>
        /// Overloads rather than overrides object.Equals. For each listed field, a pair where both
        /// sides are null or empty counts as equal, so null versus "" passes, while "a" versus null
        /// fails. Otherwise the comparison is exact and case-sensitive. Unlisted fields are
        /// ignored, and an empty list returns true.
        /// </summary>
        public bool Equals(Subscriber subscriber, List<string> synchronizationFields)
        {
            if (synchronizationFields.Contains("SystemId"))
            {
                if ((!string.IsNullOrEmpty(this.SystemId) || !string.IsNullOrEmpty(subscriber.SystemId)) && this.SystemId != subscriber.SystemId)
                {
                    return false;
                }
            }

            if (synchronizationFields.Contains("Name"))
            {
                if ((!string.IsNullOrEmpty(this.Name) || !string.IsNullOrEmpty(subscriber.Name)) && this.Name != subscriber.Name)
                {
                    return false;
                }
            }

            if (synchronizationFields.Contains("Email"))
            {
                if ((!string.IsNullOrEmpty(this.Email) || !string.IsNullOrEmpty(subscriber.Email)) && this.Email != subscriber.Email)
                {
                    return false;
                }
            }

            if (synchronizationFields.Contains("CountryCode"))
            {
                if ((!string.IsNullOrEmpty(this.CountryCode) || !string.IsNullOrEmpty(subscriber.CountryCode)) && this.CountryCode != subscriber.CountryCode)
                {
                    return false;
                }
            }

            if (synchronizationFields.Contains("PhoneNumber"))
            {
                if ((!string.IsNullOrEmpty(this.PhoneNumber) || !string.IsNullOrEmpty(subscriber.PhoneNumber)) && this.PhoneNumber != subscriber.PhoneNumber)
                {
                    return false;
                }
            }

            if (synchronizationFields.Contains("Area"))
            {
                if ((!string.IsNullOrEmpty(this.Area) || !string.IsNullOrEmpty(subscriber.Area))  && this.Area != subscriber.Area)
                {
                    return false;
                }
            }

            if (synchronizationFields.Contains("JobTitle"))
            {
                if ((!string.IsNullOrEmpty(this.JobTitle) || !string.IsNullOrEmpty(subscriber.JobTitle)) && this.JobTitle != subscriber.JobTitle)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A null list gives an empty list, never null; null entries, such as group members that
        /// are not users, are dropped.
        /// </summary>
        public static List<Subscriber> Normalize(List<Subscriber> subscribers)
        {
            if (subscribers != null)
            {
                // The method group binds to the single-subscriber overload, and each element is
                // replaced by a new cleaned copy.
                return subscribers.Where(subscriber => subscriber != null).Select(Normalize).ToList();
            }

            return new List<Subscriber>();
        }

        /// <summary>
        /// Builds a fresh object instead of changing the input. FixToLength keeps null fields as
        /// null, so "  Ann  " becomes "Ann" and a null Email stays null.
        /// </summary>
        public static Subscriber Normalize(Subscriber subscriber)
        {
            if (subscriber == null)
            {
                return null;
            }

            return new Subscriber
            {
                SystemId = subscriber.SystemId.FixToLength(128),
                Name = subscriber.Name.FixToLength(50),
                Email = subscriber.Email.FixToLength(256),
                CountryCode = subscriber.CountryCode.FixToLength(2),
                PhoneNumber = subscriber.PhoneNumber.FixToLength(20),
                Area = subscriber.Area.FixToLength(50),
                JobTitle = subscriber.JobTitle.FixToLength(100)
            };
        }
    }
}
