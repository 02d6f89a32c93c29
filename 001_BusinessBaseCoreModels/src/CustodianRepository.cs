/*
 * Queries the ESMA public registers over HTTP and maps the JSON replies onto the response classes.
 * GetCustodianList builds a Solr select URL by hand from optional filters, sends a GET and returns
 * the matching entity documents. GetActivityList posts a JSON body to the details endpoint to load
 * the child activity documents of one entity id. Both calls are synchronous, share only the static
 * ESMARegistersUrl base, and return null when the reply cannot be read as a response. The three
 * dictionary methods build fixed lookup lists, each starting with an empty pair, which matches the
 * empty string GetCustodianList treats as "no filter".
 */
using BusinessBaseCore.Models;
using Dapper;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;

namespace BusinessBaseCore.Models
{
    public class CustodianRepository
    {
        /// <summary>ESMA's registers; a caller may point it at another server.</summary>
        public static string ESMARegistersUrl { get; set; } = "https://registers.esma.europa.eu";

        /// <summary>
        /// Only "" skips a text filter. A null country, serviceName or authority throws at ToUpper
        /// or Replace, and a null entityNameSearch throws in Uri.EscapeDataString. maxRows is sent
        /// as the Solr rows limit.
        /// </summary>
        public EntityDocs[] GetCustodianList(string entityTypeCode, string entityNameSearch = "", string country = "", string serviceName = "", string authority = "", bool onlyActive = true,
            int maxRows = 1000)
        {
            // The q value is a URL-encoded Solr block-join query that selects parents with
            // type_s:parent. The child clauses appended straight after it form its inner query, so
            // entities are chosen through their matching child documents.
            string url = ESMARegistersUrl + "/solr/esma_registers_upreg/select?q=%7B%21parent+which%3D%22type_s%3Aparent%22%7D";

            // Each clause here starts with "+%2B", which decodes to a space and a plus, making the
            // clause a required term.
            string fq_iFilter = "";
            if (country != "")
            {
                // The country is upper-cased, so "de" and "DE" produce the same clause.
                fq_iFilter += "+%2Bae_homeMemberState%3A%22" + country.ToUpper() + "%22";
            }
            if (serviceName != "")
            {
                // Spaces become "+", which the server decodes back to spaces inside the quoted
                // phrase.
                fq_iFilter += "+%2Bac_serviceName%3A%22" + serviceName.Replace(" ", "+") + "%22";
            }
            fq_iFilter += "+%2Bac_authorisationNotificationDate%3A%5B2012-01-01T00%3A00%3A00Z+TO+*%5D";           // Only activities notified since 2012
            // Because the date clause is always appended, fq_iFilter is never empty at this point.
            // The first clause's joiner is stripped. With country "de" alone, the group becomes
            // "(ae_homeMemberState%3A%22DE%22+%2Bac_authorisationNotificationDate...)".
            if (CommonUtilsCore.Parse.Left(fq_iFilter, 4) == "+%2B")
            {
                fq_iFilter = fq_iFilter.Substring(4);
            }
            if (fq_iFilter != "")
            {
                fq_iFilter = "(" + fq_iFilter + ")";
            }

            // These clauses go into a separate fq parameter, which filters the parent entities
            // themselves.
            string fq_Filter = "";
            if (entityTypeCode != "")
            {
                // The type clause has no joiner because it can only come first. When no type is
                // given, the joiner of the next clause is stripped below instead.
                fq_Filter += "ae_entityTypeCode%3A%22" + entityTypeCode + "%22";
            }
            if (authority != "")
            {
                fq_Filter += "+%2Bae_competentAuthority%3A%22" + authority.Replace(" ", "+") + "%22";
            }
            if (entityNameSearch != "")
            {
                // Wildcards on both sides match the name anywhere. The value is URL-encoded, so
                // reserved characters in it cannot alter the query string.
                fq_Filter += "+%2Bae_entityName%3A(*" + Uri.EscapeDataString(entityNameSearch) + "*)";
            }
            if (CommonUtilsCore.Parse.Left(fq_Filter, 4) == "+%2B")
            {
                fq_Filter = fq_Filter.Substring(4);
            }
            // The trailing "&" closes the fq value. With none of these filters set, the URL
            // carries an empty "fq=".
            if (fq_Filter != "")
            {
                fq_Filter = fq_Filter + "&";
            }

            // Add parameters
            url += fq_iFilter + "&fq=" + fq_Filter + "&wt=json&rows=" + maxRows.ToString() + "&indent=true";

            // The client and the request are both given the full URL.
            RestClient client = new RestClient(url);
            var request = new RestRequest(url, Method.Get);
            // Host and Referer stay fixed to the ESMA site, whatever ESMARegistersUrl is set to.
            request.AddHeader("Host", "registers.esma.europa.eu");
            request.AddHeader("Referer", "https://registers.esma.europa.eu/publication/helpApp");
            RestResponse response = client.Execute(request);

            // When RestSharp reports an error message, null is returned without reading the body.
            if (string.IsNullOrEmpty(response.ErrorMessage))
            {
                EntityResponseCollection collection = JsonConvert.DeserializeObject<EntityResponseCollection>(response.Content);
                // A non-JSON body makes DeserializeObject throw. An empty body or a missing
                // "response" object gives null. Otherwise docs is returned as parsed and may
                // itself be null if the reply has no docs key.
                if (collection == null || collection.response == null)
                {
                    return null;
                }
                return collection.response.docs;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Fetches up to 10000 child rows of type aeActivity for one entity from the same upreg
        /// core, sorted by service name. The id must be the entity's register id.
        /// </summary>
        public ActivityDocs[] GetActivityList(string entityId)
        {
            string url = ESMARegistersUrl + "/publication/registersDetails/loadData";

            // Create the JSON payload for the request
            string jsonPayload = "{\"start\":0,\"rows\":10000,\"id\":\"<EntityId>\",\"searchType\":\"loadChildValues\",\"core\":\"esma_registers_upreg\",\"entityType\":\"aeActivity\",\"sortFieldDefault\":\"ac_serviceName asc\"}";
            // The id is spliced into the JSON text as it stands, so it must contain no characters
            // that would need JSON escaping.
            jsonPayload = jsonPayload.Replace("<EntityId>", entityId);

            RestClient client = new RestClient(url);
            var request = new RestRequest(url, Method.Post);
            request.Resource = url;
            request.AddHeader("Host", "registers.esma.europa.eu");
            // The Referer points at that entity's details page and is built from the same id.
            request.AddHeader("Referer", "https://registers.esma.europa.eu/publication/details?core=esma_registers_upreg&docId=" + entityId);
            request.AddHeader("Accept", "application/json");
            request.AddJsonBody(jsonPayload, "application/json");
            RestResponse response = client.Post(request);
            // This path has no ErrorMessage check. A failed call with no body makes collection
            // null, and null is then returned.
            ActivityResponseCollection collection = JsonConvert.DeserializeObject<ActivityResponseCollection>(response.Content);
            if (collection == null || collection.response == null)
            {
                return null;
            }
            return collection.response.docs;
        }

        /// <summary>
        /// Builds a new dictionary on every call. Keys are short upper-case codes and values are
        /// their readable labels. The leading empty pair gives a blank choice.
        /// </summary>
        public Dictionary<string, string> GetEntityTypes()
        {
            return new Dictionary<string, string>()
            {
                { "", "" },{ "MIF", "Investment firm" },{ "UCI", "UCITS management company" },{ "AIF", "Alternative Investment Fund Managers" },{ "MIR", "Regulated market" },{ "MIT", "Multilateral trading facility" },
                { "MIE", "Small and Medium Growth Markets" },{ "MIS", "Systematic internaliser" }
            };
        }

        /// <summary>
        /// Keyed by country name, with the authority's name as the value. Values may repeat, as
        /// Finanstilsynet does, but a repeated key would throw when the initializer runs.
        /// </summary>
        public Dictionary<string, string> GetAuthorities()
        {
            return new Dictionary<string, string>()
            {
                { "", "" },
                {"Belgium","Financial Services and Markets Authority (FSMA)" },
                {"Bulgaria","Комисията за финансов надзор (FSC)" },
                {"Czech Republic","Česká národní banka (CNB)" },
                {"Denmark","Finanstilsynet" },
                {"Germany","Bundesanstalt für Finanzdienstleistungsaufsicht (BaFin)" },
                {"Estonia","Finantsinspektsioon (FSA)" },
                {"Ireland","Central Bank of Ireland" },
                {"Greece","Ελληνική Επιτροπή Κεφαλαιαγοράς (HCMC)" },
                {"Spain","Comisión Nacional del Mercado de Valores (CNMV)" },
                {"France","Autorité des Marchés Financiers (AMF)" },
                {"Croatia","Hrvatska agencija za nadzor financijskih usluga (HANFA)" },
                {"Italy","Commissione Nazionale per le Società e la Borsa (CONSOB)" },
                {"Cyprus","Επιτροπή Κεφαλαιαγοράς Κύπρου (CySEC)" },
                {"Latvia","Finanšu un kapitāla tirgus komisija (FKTK)" },
                {"Lithuania","Lietuvos Bankas" },
                {"Luxembourg","Commission de Surveillance du Secteur Financier (CSSF)" },
                {"Hungary","Magyar Nemzeti Bank (MNB)" },
                {"Malta","Malta Financial Services Authority (MFSA)" },
                {"Netherlands","Autoriteit Financiële Markten (AFM)" },
                {"Austria","Finanzmarktaufsicht (FMA)" },
                {"Poland","Komisja Nadzoru Finansowego (KNF)" },
                {"Portugal","Comissão do Mercado de Valores Mobiliários (CMVM)" },
                {"Romania","Autoritatea de Supraveghere Financiară (ASF)" },
                {"Slovenia","Agencija za trg vrednostnih papirjev (ATVP)" },
                {"Slovakia","Národná Banka Slovenska (NBS)" },
                {"Finland","Finanssivalvonta (FSA)" },
                {"Sweden","Finansinspektionen (FI)" },
                {"Iceland","Central Bank of Iceland" },
                {"Liechtenstein","Finanzmarktaufsicht (FMA)" },
                {"Norway","Finanstilsynet" },
                {"EU","EFTA Surveillance Authority" },
            };
        }

        /// <summary>
        /// Key and value are the same text in each pair. GetCustodianList turns spaces in such a
        /// name into "+" before quoting it.
        /// </summary>
        public Dictionary<string, string> GetServiceNames()
        {
            return new Dictionary<string, string>()
            {
                { "", "" },
                {"BOND (Bonds)","BOND (Bonds)"},
                {"CRFT (certificates)","CRFT (certificates)"},
                {"DERV (Derivative)","DERV (Derivative)"},
                {"DPRS (depositary receipts)","DPRS (depositary receipts)"},
                {"EMAL (Emission Allowances)","EMAL (Emission Allowances)"},
                {"ETCS (ETCs)","ETCS (ETCs)"},
                {"ETFS (ETFs)","ETFS (ETFs)"},
                {"ETNS (ETNs)","ETNS (ETNs)"},
                {"OTHR (other equity-like financial instruments)","OTHR (other equity-like financial instruments)"},
                {"SDRV (Securitised derivatives)","SDRV (Securitised derivatives)"},
                {"SFPS (Structured Finance Products)","SFPS (Structured Finance Products)"},
                {"SHRS (shares)","SHRS (shares)"},
                {"Advice on capital structure","Advice on capital structure"},
                {"Alternative Investment Fund Management","Alternative Investment Fund Management"},
                {"Dealing on own account","Dealing on own account"},
                {"Foreign exchange services","Foreign exchange services"},
                {"Granting credits or loans","Granting credits or loans"},
                {"Reception and transmission of orders","Reception and transmission of orders"},
                {"Portfolio Management","Portfolio Management"},
                {"Investment advice","Investment advice"},
                {"Research and financial analysis","Research and financial analysis"},
                {"Investment services regarding certain financial instruments","Investment services regarding certain financial instruments"},
                {"Safekeeping and administration","Safekeeping and administration"},
                {"Placing without firm commitment","Placing without firm commitment"},
                {"Services related to underwriting","Services related to underwriting"},
                {"UCITS Management","UCITS Management"}
            };
        }
    }
}
