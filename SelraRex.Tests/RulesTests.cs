/*
 * Unit tests that call the program's rule code directly in this process. They cover the SQL
 * password cipher, how product codes pack into installer IDs, the flag mapping of the network
 * adapter insert, and the XML encoding of records.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace SelraRex.Tests
{
    public class RulesTests
    {
        [Fact]
        public void Sql_password_is_TripleDES_of_the_MD5_key_in_Base64()
        {
            // Encrypts a password the same way DB_Ini does and expects DecryptTripleDES to return
            // it; input that is not Base64 must throw.
            using (var des = new TripleDESCryptoServiceProvider { Mode = CipherMode.ECB })
            {
                des.Key = MD5.Create().ComputeHash(Encoding.ASCII.GetBytes("<TRIPLE_DES_KEY>"));
                byte[] plain = Encoding.ASCII.GetBytes("Pa55-word!");
                string stored = Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
                Assert.Equal("Pa55-word!", Crypto.Cipher.DecryptTripleDES(stored, "<TRIPLE_DES_KEY>"));
            }
            Assert.ThrowsAny<Exception>(() => Crypto.Cipher.DecryptTripleDES("not base64!", "<TRIPLE_DES_KEY>"));
        }

        [Fact]
        public void Product_codes_pack_into_the_installer_ID_and_other_keys_stay()
        {
            // Surrounding spaces are trimmed and the braces dropped. The first three groups are
            // reversed (12345678 → 87654321, ABCD → DCBA, EF01 → 10FE), and the last two swap each
            // pair of characters (2345 → 3254, 6789ABCDEF01 → 7698BADCFE10).
            Assert.Equal("87654321DCBA10FE32547698BADCFE10", Module1.ProductCode_To_MSInstallerID(" {12345678-ABCD-EF01-2345-6789ABCDEF01} "));
            Assert.False(Module1.IsProductCode("12345678-ABCD-EF01-2345-6789ABCDEF01"));
            // A key without GUID shape comes back unchanged.
            Assert.Equal("{1234-5678}", Module1.ProductCode_To_MSInstallerID("{1234-5678}"));
        }

        [Fact]
        public void Network_adapter_flags_other_than_1_are_stored_as_0()
        {
            var adapter = new Module1.NetworkAdapters_Type
            {
                IP_Enabled = 'Y', IP_Gateway_Cost_Metric = "METRIC", DHCP_Enabled = 'Y', DHCP_Server = "DHCPSRV",
                DNS_DomainSuffixSearchOrder = "SUFFIX", DNS_Enabled_For_WINS = '1', DNS_Enabled_Domain_Registration = 'T',
                WINS_Enable_LMHosts = '1', WINS_Primary = "WINS1", Database_Path = "DBPATH", Tcp_Window_Size = "64240",
            };
            // Index 1 of the returned statements is the insert. Parameter names are replaced by
            // their quoted values, longest name first, so a name that is a prefix of another never
            // cuts into it.
            string insert = Module1.DB_SQL_NetworkAdapters(adapter)[1];
            foreach (var parameter in Module1.Sql_Parameters.OrderByDescending(p => p.ParameterName.Length))
                insert = insert.Replace(parameter.ParameterName, "'" + parameter.Value + "'");
            // Only '1' stays 1: 'Y', 'T' and unset flags are stored as 0.
            Assert.Contains("'METRIC','0','DHCPSRV'", insert);
            Assert.Contains("'SUFFIX','1','0','0','1','WINS1'", insert);
            Assert.Contains("'DBPATH','0','64240'", insert);
        }

        [Fact]
        public void StructToXML_encodes_string_fields_of_records_and_nested_arrays()
        {
            // As the asserts expect, & becomes xFABC1, < becomes xFABC2, > becomes xFABC3, '
            // becomes xFABC4 and " becomes xFABC5. The record inside the passed array is changed
            // in place too.
            object sw = new[] { new Module1.SW_Rec_Type { DisplayName = "A&B <x>", Publisher = "O'Neil \"Q\"" } };
            string xml = XML.structToXML(ref sw);
            Assert.Contains("<DisplayName>AxFABC1B xFABC2xxFABC3</DisplayName>", xml);
            Assert.Contains("<Publisher>OxFABC4Neil xFABC5QxFABC5</Publisher>", xml);
            Assert.Equal("AxFABC1B xFABC2xxFABC3", ((Module1.SW_Rec_Type[])sw)[0].DisplayName);

            // The system record is passed as a copy: its own fields stay, its arrays' records change.
            object hw = new Module1.System_Rec_Type
            {
                Model = "M&M",
                Processor_Rec_Array = new[] { new Module1.Processor_Type { Name = "Core<2>" } },
            };
            xml = XML.structToXML(ref hw);
            // The system record's own field gets standard XML escaping (&amp;), while records in
            // its arrays get the xFABC forms.
            Assert.Contains("<Model>M&amp;M</Model>", xml);
            Assert.Contains("<Name>CorexFABC22xFABC3</Name>", xml);
        }
    }
}
