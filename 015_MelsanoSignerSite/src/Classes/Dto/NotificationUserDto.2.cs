/*
 * Reduces recipients from document users, approver rule users, participant models and users to one
 * notification shape, with every constructor funnelling into the six-argument one. Equality and
 * hashing use the same five fields, so collections such as HashSet or Distinct can merge duplicate
 * recipients.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Entities;
using System;

namespace Melsano.Signer.Site.Classes.Dto
{
    /// <summary>
    /// User data for notificationUser
    /// </summary>
    public class NotificationUserDto
    {
        /// <summary>
        /// Gets the userId
        /// </summary>
        public Guid UserId { get; set; }
        public string EmailAddress { get; set; }
        public string Name { get; set; }
        public string MobileDeviceToken { get; set; }
        public string Phone { get; set; }
        public NotificationLanguage? NotificationLanguage { get; set; }
        /// <summary>
        /// Reads through documentUser.User, so that navigation must be loaded; NotificationLanguage
        /// stays null.
        /// </summary>
        public NotificationUserDto(DocumentUser documentUser) : this(
            documentUser.UserId,
            documentUser.User.EmailAddress,
            documentUser.User.Name,
            documentUser.User.MobileDeviceToken,
            documentUser.User.Phone) { }

        /// <summary>
        /// Uses the rule's own e-mail address when set and falls back to the linked user's address
        /// only when it is null.
        /// </summary>
        public NotificationUserDto(ApproverRuleUser approverRuleUser) : this(
            approverRuleUser.UserId,
            approverRuleUser.EmailAddress ?? approverRuleUser.User.EmailAddress,
            approverRuleUser.User.Name,
            approverRuleUser.User.MobileDeviceToken,
            approverRuleUser.User.Phone) { }

        /// <summary>
        /// Id must have a value or Value throws InvalidOperationException; device token, phone and
        /// language stay null.
        /// </summary>
        public NotificationUserDto(ParticipantUserModel user) : this(
            user.Id.Value,
            user.Email,
            user.Name,
            null,
            null)
        { }

        /// <summary>
        /// The only source-specific constructor here that passes a notification language.
        /// </summary>
        public NotificationUserDto(User user) : this(
            user.Id,
            user.EmailAddress,
            user.Name,
            user.MobileDeviceToken,
            user.Phone,
            user.NotificationLanguage) { }

        public NotificationUserDto(Guid userId, string emailAddress, string name, string mobileDeviceToken, string phone, NotificationLanguage? notificationLanguage = null)
        {
            UserId = userId;
            EmailAddress = emailAddress;
            Name = name;
            MobileDeviceToken = mobileDeviceToken; 
            Phone = phone;
            NotificationLanguage = notificationLanguage;
        }

        /// <summary>
        /// NotificationLanguage is left out of equality and of GetHashCode, so two instances
        /// differing only in language are treated as the same recipient.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj is NotificationUserDto dto)
            {
                // String comparisons are ordinal and case-sensitive, so e-mails differing only in
                // letter case make two distinct recipients.
                return UserId.Equals(dto.UserId)
                    && Name == dto.Name
                    && EmailAddress == dto.EmailAddress 
                    && MobileDeviceToken == dto.MobileDeviceToken
                    && Phone == dto.Phone;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Hashes exactly the fields Equals compares, so equal instances always produce equal
            // hash codes.
            return HashCode.Combine(UserId, Name, EmailAddress, MobileDeviceToken, Phone);
        }
    }
}
