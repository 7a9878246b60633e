// Stand-in for the time-stamp authority (TSA) and the validation (VA) server: one HTTP server on
// a loopback port. POST /tsa takes an RFC 3161 request and answers with a response signed by its
// own key and certificate (made at start, or read from a PFX). POST /va takes the form fields
// base64P7File and comment and answers a short text saying whether that PKCS#7 verifies.
//   TsaServer.exe PORT [PFX PASSWORD]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;

static class Program
{
    static int serial;

    static int Main(string[] args)
    {
        AsymmetricKeyParameter key;
        X509Certificate cert;
        if (args.Length >= 3)
            ReadPfx(args[1], args[2], out key, out cert);
        else
            MakeKey(out key, out cert);
        TimeStampTokenGenerator tokens = new TimeStampTokenGenerator(key, cert, TspAlgorithms.Sha256, "1.3.6.1.4.1.99999.1");
        tokens.SetCertificates(CollectionUtilities.CreateStore(new List<X509Certificate> { cert }));

        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
        listener.Start();
        Console.WriteLine("TSA at http://127.0.0.1:" + args[0] + "/tsa, VA at http://127.0.0.1:" + args[0] + "/va");
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            byte[] body;
            using (MemoryStream buffer = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            byte[] answer;
            try
            {
                if (context.Request.Url.AbsolutePath == "/tsa")
                {
                    context.Response.ContentType = "application/timestamp-reply";
                    // A generator keeps its status text, so each request gets its own.
                    answer = new TimeStampResponseGenerator(tokens, TspAlgorithms.Allowed).Generate(new TimeStampRequest(body), BigInteger.ValueOf(++serial), DateTime.UtcNow).GetEncoded();
                }
                else if (context.Request.Url.AbsolutePath == "/va")
                {
                    context.Response.ContentType = "text/plain; charset=utf-8";
                    answer = Encoding.UTF8.GetBytes(Verify(Form(Encoding.ASCII.GetString(body))));
                }
                else
                {
                    context.Response.StatusCode = 404;
                    answer = new byte[0];
                }
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 400;
                answer = Encoding.UTF8.GetBytes(e.Message);
            }
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }

    /// <summary>Whether each signer of the posted PKCS#7 verifies with its certificate in the PKCS#7.</summary>
    static string Verify(Dictionary<string, string> form)
    {
        string comment = form.ContainsKey("comment") ? " (" + form["comment"] + ")" : "";
        CmsSignedData signedData;
        try
        {
            signedData = new CmsSignedData(Convert.FromBase64String(form["base64P7File"]));
        }
        catch (Exception e)
        {
            return "FAIL: not a PKCS#7 SignedData: " + e.Message + comment;
        }
        IStore<X509Certificate> certs = signedData.GetCertificates();
        foreach (SignerInformation signer in signedData.GetSignerInfos().GetSigners())
        {
            X509Certificate cert = certs.EnumerateMatches(signer.SignerID).FirstOrDefault();
            if (cert == null)
                return "FAIL: no certificate for a signer" + comment;
            bool verifies;
            try
            {
                verifies = signer.Verify(cert);
            }
            catch (Exception)
            {
                verifies = false;
            }
            if (!verifies)
                return "FAIL: the signature of " + cert.SubjectDN + " does not verify" + comment;
        }
        return "OK: " + signedData.GetSignerInfos().Count + " signature(s) verify" + comment;
    }

    static Dictionary<string, string> Form(string body)
    {
        return body.Split('&').Select(pair => pair.Split(new[] { '=' }, 2))
            .ToDictionary(pair => pair[0], pair => pair.Length > 1 ? Uri.UnescapeDataString(pair[1].Replace('+', ' ')) : "");
    }

    static void ReadPfx(string path, string password, out AsymmetricKeyParameter key, out X509Certificate cert)
    {
        Pkcs12Store store = new Pkcs12StoreBuilder().Build();
        store.Load(File.OpenRead(path), password.ToCharArray());
        string alias = store.Aliases.First(store.IsKeyEntry);
        key = store.GetKey(alias).Key;
        cert = store.GetCertificate(alias).Certificate;
    }

    /// <summary>A key of its own and a certificate for time stamping only.</summary>
    static void MakeKey(out AsymmetricKeyParameter key, out X509Certificate cert)
    {
        RsaKeyPairGenerator generator = new RsaKeyPairGenerator();
        generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
        AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();
        X509V3CertificateGenerator certificate = new X509V3CertificateGenerator();
        X509Name name = new X509Name("C=TW,O=Stand-in TSA,CN=Stand-in Time Stamp Authority");
        certificate.SetSerialNumber(BigInteger.One);
        certificate.SetIssuerDN(name);
        certificate.SetSubjectDN(name);
        certificate.SetNotBefore(DateTime.UtcNow.AddDays(-1));
        certificate.SetNotAfter(DateTime.UtcNow.AddYears(1));
        certificate.SetPublicKey(pair.Public);
        certificate.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.id_kp_timeStamping));
        key = pair.Private;
        cert = certificate.Generate(new Asn1SignatureFactory("SHA256WITHRSA", key));
    }
}
