/*
 * Signs text for COM callers and returns the encoded CMS/PKCS#7 message as base64. Both entry
 * points ask the user to pick a certificate from the current user's personal store, build a
 * CmsSigner, use SHA-256 as the digest when that certificate is itself signed with sha256RSA,
 * sign, then check the hash and signature before returning. Sign embeds the text's ASCII bytes,
 * while SignEDI decodes base64 input and produces a detached signature.
 */
using System;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace WELRODEX.DigitalSignature
{
    /// <summary>
    /// Dual interface; the DispIds fix the dispatch numbers that late-bound callers use.
    /// </summary>
    [ComVisible(true)]
    [Guid("E86A9038-368D-4e8f-B389-FDEF38935B2F"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ISigner
    {
        [DispId(1)]
        string Sign(string contentToSign);
        [DispId(2)]
        string SignEDI(string contentToSign);
    }

    [
        Guid("873355E1-2D0D-476f-9BEF-C7E645024C32"), 
        ClassInterface(ClassInterfaceType.None), 
        ComDefaultInterface(typeof(ISigner)), 
        ComVisible(true), 
        ProgId("WELRODEX.DigitalSignature.Signer")
    ]
    public class Signer : ScriptSafety, ISigner
    {
        public string SignEDI(string contentToSign)
        {
            var documentBytes = Convert.FromBase64String(contentToSign);
            // The true flag makes the signature detached, so the encoded result omits the content
            // and a verifier must supply the original bytes.
            SignedCms signedCms = new SignedCms(new ContentInfo(documentBytes), true);

            X509Certificate2 signingCertificate = PromptForCertificateSelection();

            CmsSigner cmsSigner = new CmsSigner(signingCertificate);
            // Embeds only the signer's certificate, not its chain.
            cmsSigner.IncludeOption = X509IncludeOption.EndCertOnly;

            if (isSHA2Certificate(signingCertificate))
            {
                cmsSigner.DigestAlgorithm = new Oid("SHA256");
            }

            // With silent set to false, signing may show UI such as a key PIN prompt.
            signedCms.ComputeSignature(cmsSigner, false);
            var signedContent = signedCms.Encode();
            signedCms.CheckHash();
            // True limits the check to the signature and skips certificate chain validation; a
            // failed check throws.
            signedCms.CheckSignature(true);
            return Convert.ToBase64String(signedContent);
        }

        public string Sign(string contentToSign) {
            // Any non-ASCII character throws instead of being replaced.
            Byte[] documentBytesRaw = Encoding.GetEncoding("us-ascii", EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback).GetBytes(contentToSign);
            SignedCms signedCms = new SignedCms(new ContentInfo(documentBytesRaw));

            X509Certificate2 signingCertificate = PromptForCertificateSelection();

            CmsSigner cmsSigner = new CmsSigner(signingCertificate);
            if (isSHA2Certificate(signingCertificate))
            {
                cmsSigner.DigestAlgorithm = new Oid("SHA256");
            }

            signedCms.ComputeSignature(cmsSigner, false);
            var signedContent = signedCms.Encode();
            signedCms.CheckHash();
            signedCms.CheckSignature(true);
            return Convert.ToBase64String(signedContent);
        }

        protected virtual X509Certificate2 PromptForCertificateSelection()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);

            // SingleSelection means index 0 holds the chosen certificate.
            X509Certificate2Collection selectedOption = X509Certificate2UI.SelectFromCollection(store.Certificates, "Select a certificate",
                                                                                                "Select a certificate", X509SelectionFlag.SingleSelection);
            store.Close();

            return selectedOption[0];
        }

        private bool isSHA2Certificate(X509Certificate2 signingCertificate)
        {
            // For example, "sha1RSA" keeps the CmsSigner default digest.
            return signingCertificate.SignatureAlgorithm.FriendlyName.ToLower() == "sha256rsa";
        }
    }
}
