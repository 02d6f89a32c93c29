/*
 * Mirrors the JSON shape of GLEIF LEI records so System.Text.Json can deserialize them: a
 * collection holds records, each record splits into an entity part and a registration part, and
 * addresses, names and authorities nest below those. Leaf values arrive as objects whose text sits
 * under a "$" key, with "@xml:lang" carrying a language attribute. UnnamedType and UnnamedDateType
 * model those wrappers and convert implicitly to and from string and DateTime?, so callers can use
 * them as plain values.
 */
using CommonUtilsCore;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace BusinessBaseCore.Models
{
    [Serializable]
    public class GLEIFCollection
    {
        /// <summary>
        /// By default JSON keys must match these names exactly, and a missing "records" key leaves
        /// the list null.
        /// </summary>
        [JsonPropertyName("records")]
        public List<LeiRecord> records { get; set; }
    }
    [Serializable]
    public class LeiRecord
    {
        /// <summary>
        /// The LEI arrives as a "$" wrapper rather than a bare string, hence UnnamedType.
        /// </summary>
        [JsonPropertyName("LEI")]
        public UnnamedType Lei { get; set; }
        [JsonPropertyName("Entity")]
        public Entity Entity { get; set; }
        [JsonPropertyName("Registration")]
        public Registration Registration { get; set; }
    }

    public class LEIAddress
    {
        [JsonPropertyName("@xml:lang")]
        public string XmlLang { get; set; }
        [JsonPropertyName("FirstAddressLine")]
        public UnnamedType FirstAddressLine { get; set; }
        [JsonPropertyName("City")]
        public UnnamedType City { get; set; }
        [JsonPropertyName("Region")]
        public UnnamedType Region { get; set; }
        [JsonPropertyName("Country")]
        public UnnamedType Country { get; set; }
        [JsonPropertyName("PostalCode")]
        public UnnamedType PostalCode { get; set; }
    }

    /// <summary>
    /// The entity part of a GLEIF record.
    /// </summary>
    public class Entity
    {
        [JsonPropertyName("LegalName")]
        public LegalName LegalName { get; set; }
        [JsonPropertyName("LegalAddress")]
        public LEIAddress LegalAddress { get; set; }
        [JsonPropertyName("HeadquartersAddress")]
        public LEIAddress HeadquartersAddress { get; set; }
        [JsonPropertyName("RegistrationAuthority")]
        public RegistrationAuthority RegistrationAuthority { get; set; }
        [JsonPropertyName("LegalForm")]
        public LegalForm LegalForm { get; set; }
    }

    public class LegalForm
    {
        [JsonPropertyName("EntityLegalFormCode")]
        public UnnamedType EntityLegalFormCode { get; set; }
    }

    public class LegalName
    {
        [JsonPropertyName("@xml:lang")]
        public string XmlLang { get; set; }
        /// <summary>
        /// Here "$" maps straight to a string, so the legal name needs no wrapper conversion.
        /// </summary>
        [JsonPropertyName("$")]
        public string Name { get; set; }
    }

    public class RegistrationAuthority
    {
        [JsonPropertyName("RegistrationAuthorityID")]
        public UnnamedType RegistrationAuthorityId { get; set; }
        [JsonPropertyName("RegistrationAuthorityEntityID")]
        public UnnamedType RegistrationAuthorityEntityId { get; set; }
    }

    /// <summary>
    /// The registration part of a GLEIF record.
    /// </summary>
    public class Registration
    {
        [JsonPropertyName("InitialRegistrationDate")]
        public UnnamedDateType InitialRegistrationDate { get; set; }
        [JsonPropertyName("ValidationAuthority")]
        public ValidationAuthority ValidationAuthority { get; set; }
    }

    public class UnnamedDateType
    {
        [JsonPropertyName("$")]
        public DateTime? Date { get; set; }

        /// <summary>
        /// A null wrapper converts to null instead of throwing, so an absent date can be assigned
        /// directly to a DateTime?.
        /// </summary>
        public static implicit operator DateTime?(UnnamedDateType datetype)
        {
            if (datetype == null) return null;

            return datetype.Date;
        }
        /// <summary>
        /// Only a non-nullable DateTime converts into the wrapper, and each conversion allocates a
        /// new instance.
        /// </summary>
        public static implicit operator UnnamedDateType(DateTime date)
        {
            UnnamedDateType type = new UnnamedDateType
            {
                Date = date
            };

            return type;
        }
        public override string ToString()
        {
            // Gives null when no date is set, otherwise the date text in the current culture's
            // format.
            if(Date.HasValue == false) return null;
            return Date.ToString();
        }
    }

    public class UnnamedType
    {
        [JsonPropertyName("$")]
        public string Text { get; set; }

        public static implicit operator string(UnnamedType lei)
        {
            // A missing wrapper converts to a null string rather than throwing.
            if (lei == null) return null;
            return lei.Text;
        }

        /// <summary>
        /// A null string still yields a new wrapper whose Text is null, so this conversion never
        /// returns null.
        /// </summary>
        public static implicit operator UnnamedType(string text)
        {
            UnnamedType type = new UnnamedType
            {
                Text = text
            };

            return type;
        }

        public override string ToString()
        {
            return Text;
        }
    }

    public class ValidationAuthority
    {
        [JsonPropertyName("ValidationAuthorityID")]
        public UnnamedType ValidationAuthorityId { get; set; }
        [JsonPropertyName("ValidationAuthorityEntityID")]
        public UnnamedType ValidationAuthorityEntityId { get; set; }
    }
}
