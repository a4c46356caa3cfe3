/*
 * Imports a PKCS#12 seal certificate for file signatures, taking it from a file path or a base64
 * string together with its password. It stores the certificate's raw bytes under the SEAL_CERT
 * setting. It exports the RSA private key as PKCS#8, encrypts it with a data protector, and stores
 * it under SEAL_CERT_PROTECTED_KEY before saving the settings.
 */
using System.Security.Cryptography.X509Certificates;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine.Commands;
using Microsoft.AspNetCore.DataProtection;

namespace Melsano.AmpliaRegNg.Site.Commands;

[Command("import-seal-cert", "Imports a seal certificate to use in file signatures")]
public class ImportSealCertificateCommand : ICommand
{
    private readonly IDataProtectionProvider dataProtectionProvider;
    private readonly SettingRepository settingRepository;

    public ImportSealCertificateCommand(
        IDataProtectionProvider dataProtectionProvider,
        SettingRepository settingRepository
    )
    {
        this.dataProtectionProvider = dataProtectionProvider;
        this.settingRepository = settingRepository;
    }

    public async Task RunAsync(List<string> args)
    {
        // A wrong argument count only prints the usage and returns, so the command does not fail.
        if (args.Count != 2)
        {
            Console.WriteLine("Syntax: dotnet Melsano.AmpliaRegNg.Site.dll -- import-seal-cert <pfx path or content> <pfx password>");
            return;
        }

        string pfxArg = args[0];
        string password = args[1];

        // The first argument can be a pfx content base64 or a valid path with pfx file
        byte[] pfxBytes;
        // The file check runs first, so an argument naming an existing file is never treated as
        // base64.
        if (File.Exists(pfxArg))
        {
            pfxBytes = File.ReadAllBytes(pfxArg);
        }
        else
        {
            try
            {
                pfxBytes = Convert.FromBase64String(pfxArg);
            }
            catch
            {
                throw new Exception("The given argument is neither an existing file nor a valid base64 string: " + pfxArg);
            }
        }

        // Exportable is required for ExportPkcs8PrivateKey to succeed. A wrong password makes the
        // load throw before anything is stored.
        using var certWithKey = X509CertificateLoader.LoadPkcs12(pfxBytes, password, X509KeyStorageFlags.Exportable);

        // Data protected under this purpose string can be unprotected only by a protector created
        // with the same purpose.
        var protector = dataProtectionProvider.CreateProtector(DataProtectionPurposes.SealCertificateKeyProtection);

        // Ensure file signer private key is in pkcs8 format
        byte[] protectedKey = protector.Protect(certWithKey.GetRSAPrivateKey()!.ExportPkcs8PrivateKey());

        // Save cert and protected key to DB
        await settingRepository.SetBinaryAsync("SEAL_CERT", certWithKey.RawData);
        await settingRepository.SetBinaryAsync("SEAL_CERT_PROTECTED_KEY", protectedKey);

        await settingRepository.SaveChangesAsync();

        Console.WriteLine("Seal certificate imported successfully.");
    }
}
