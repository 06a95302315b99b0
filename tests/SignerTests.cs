/*
 * Tests the Signer through TestSigner, which loads a PFX file from the test output folder instead
 * of prompting the user. Each Base64 result is decoded as CMS to check the embedded content, the
 * digest OID and detached verification. A second class checks the answers given through
 * IObjectSafety.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Xunit;

namespace WELRODEX.DigitalSignature.Tests
{
    // Hands the Signer a test certificate in place of the user's pick from the store.
    class TestSigner : Signer
    {
        private readonly string pfx;
        public TestSigner(string pfx) { this.pfx = pfx; }

        /// <summary>
        /// Replaces the certificate picker so the tests run without a dialog. The named file must
        /// sit beside the test assembly and open with the password given here.
        /// </summary>
        protected override X509Certificate2 PromptForCertificateSelection()
        {
            return new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, pfx), "test");
        }
    }

    public class SignerTests
    {
        /// <summary>
        /// Well-known OIDs of SHA-256 and SHA-1, compared with the signer's DigestAlgorithm value.
        /// </summary>
        private const string Sha256 = "2.16.840.1.101.3.4.2.1";
        private const string Sha1 = "1.3.14.3.2.26";

        private static SignedCms Decode(string signature)
        {
            SignedCms signedCms = new SignedCms();
            signedCms.Decode(Convert.FromBase64String(signature));
            return signedCms;
        }

        [Fact]
        public void Sign_embeds_the_ascii_text_with_sha256_for_a_sha256RSA_certificate()
        {
            SignedCms signedCms = Decode(new TestSigner("sha256RSA.pfx").Sign("some text"));

            // Passing true checks only the signature and not the certificate chain, so a
            // self-signed test certificate passes.
            signedCms.CheckSignature(true);
            Assert.Equal(Encoding.ASCII.GetBytes("some text"), signedCms.ContentInfo.Content);
            Assert.Equal(Sha256, signedCms.SignerInfos[0].DigestAlgorithm.Value);
            // Text outside ASCII must throw rather than be silently replaced, so the signed bytes
            // always match the given text.
            Assert.Throws<EncoderFallbackException>(() => new TestSigner("sha256RSA.pfx").Sign("Müller"));
        }

        [Fact]
        public void Sign_keeps_the_default_digest_for_a_certificate_that_is_not_sha256RSA()
        {
            SignedCms signedCms = Decode(new TestSigner("sha1RSA.pfx").Sign("some text"));

            Assert.Equal(Sha1, signedCms.SignerInfos[0].DigestAlgorithm.Value);
        }

        [Fact]
        public void SignEDI_is_detached_and_checks_only_against_the_decoded_input()
        {
            // Byte 250 lies above the ASCII range, so the test shows that SignEDI signs the
            // decoded bytes themselves.
            byte[] content = { 0, 1, 2, 250 };
            byte[] signature = Convert.FromBase64String(new TestSigner("sha256RSA.pfx").SignEDI(Convert.ToBase64String(content)));

            // A detached signature carries no content, so the same bytes are supplied again and
            // true marks the message as detached.
            SignedCms detached = new SignedCms(new ContentInfo(content), true);
            detached.Decode(signature);
            detached.CheckSignature(true);
            Assert.Equal(Sha256, detached.SignerInfos[0].DigestAlgorithm.Value);

            // Only the last byte differs (251 instead of 250), and verification must still fail,
            // proving that the signature covers every byte.
            SignedCms other = new SignedCms(new ContentInfo(new byte[] { 0, 1, 2, 251 }), true);
            other.Decode(signature);
            Assert.ThrowsAny<CryptographicException>(() => other.CheckSignature(true));
        }

        [Fact]
        public void SignEDI_throws_FormatException_for_text_that_is_not_Base64()
        {
            Assert.Throws<FormatException>(() => new TestSigner("sha256RSA.pfx").SignEDI("not base64!"));
        }
    }

    public class ScriptSafetyTests
    {
        [Fact]
        public void Reports_safe_for_untrusted_callers_and_data_and_ignores_changes()
        {
            const int Safe = (int)(ObjectSafetyOptions.InterfacesafeForUntrustedCaller | ObjectSafetyOptions.InterfacesafeForUntrustedData);
            IObjectSafety safety = new Signer();
            Guid iid = typeof(ISigner).GUID;
            int supported, enabled;

            // Asking to enable nothing still returns 0 and changes nothing, since the Get that
            // follows reports both flags as supported and enabled.
            Assert.Equal(0, safety.SetInterfaceSafetyOptions(ref iid, Safe, 0));
            Assert.Equal(0, safety.GetInterfaceSafetyOptions(ref iid, out supported, out enabled));
            Assert.Equal(Safe, supported);
            Assert.Equal(Safe, enabled);
        }
    }
}
