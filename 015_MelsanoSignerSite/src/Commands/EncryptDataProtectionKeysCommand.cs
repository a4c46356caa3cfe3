/*
 * Console command that takes each stored data protection key whose XML still holds a plain
 * masterKey element and replaces that element with an encryptedSecret produced by XmlEncryptor. It
 * rejects any argument and aborts when no encryption key is configured. It then asks for a y/n
 * confirmation and loads every key row from the database context. It rewrites the XML of only
 * those keys that need encryption and saves them all in one call at the end. The running
 * application sees the result only after a restart.
 */
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Commands;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.DataProtection;
using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using Microsoft.AspNetCore.DataProtection.XmlEncryption;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Melsano.Signer.Site.Commands;

[Command("encrypt-dpkeys", "Encrypt all non encrypted data protections keys. Only encryption key is supported at the moment")]
public class EncryptDataProtectionKeysCommand : ICommand
{
    private const string Syntax = "Syntax:\n\tencrypt-dpkeys";

    private readonly IServiceProvider serviceProvider;
    private readonly AppDbContext dbContext;
    private readonly IOptions<GeneralConfig> generalConfig;

    public EncryptDataProtectionKeysCommand(IServiceProvider serviceProvider, AppDbContext dbContext, IOptions<GeneralConfig> generalConfig)
    {
        this.serviceProvider = serviceProvider;
        this.dbContext = dbContext;
        this.generalConfig = generalConfig;
    }

    public async Task RunAsync(List<string> args)
    {
        // The command takes no arguments; passing any argument throws, with the syntax text as the
        // message.
        if (args.Count > 0)
        {
            throw new Exception(EncryptDataProtectionKeysCommand.Syntax);
        }

        // Only checks that GeneralConfig.EncryptionKey is set. A null or empty value stops the
        // command before the prompt, and nothing in the database is touched.
        if (string.IsNullOrEmpty(generalConfig.Value.EncryptionKey))
        {
            Console.WriteLine("No encryption key found! Aborting");
            return;
        }

        string response;
        var quit = false;
        // The prompt repeats until the answer is y or n, in any letter case. Any other input,
        // including an empty line, asks again.
        do
        {
            Console.WriteLine("Are you sure you'd like to encrypt all non encrypted data protections keys?\r\n" +
                                                        "MAKE SURE KEYS ARE BACKED UP BEFORE CONTINUING!\r\n" +
                                                        "(y/n)");
            response = Console.ReadLine();
            quit = response.Equals("n", StringComparison.InvariantCultureIgnoreCase);
        }
        while (!response.Equals("y", StringComparison.InvariantCultureIgnoreCase) && !quit);

        if (quit)
        {
            return;
        }

        List<DataProtectionKey> keys = await dbContext.DataProtectionKeys.ToListAsync();

        Console.WriteLine($"Found {keys.Count} keys");
        int updatedKeysCount = 0;
        // One encryptor, built from the service provider, is reused for every key in the loop.
        XmlEncryptor xmlEncryptor = new XmlEncryptor(serviceProvider);
        foreach (var key in keys)
        {
            // Load a xml document using the key
            XmlDocument doc = new XmlDocument();
            // LoadXml throws on malformed key XML. Nothing here catches that, so one bad row ends
            // the run before SaveChangesAsync, and no key is changed.
            doc.LoadXml(key.Xml);

            // Read the xml document using a node reader, which results in an XDocument that is easier to read and work with
            using (var nodeReader = new XmlNodeReader(doc))
            {
                XDocument keyDoc = XDocument.Load(nodeReader);

                // The key is only encrypted if it doesn't have a masterKey element
                var masterKeyElement = keyDoc.XPathSelectElement("//masterKey");
                if (masterKeyElement != null)
                {
                    // Encrypt the key
                    var encryptedMasterKey = xmlEncryptor.Encrypt(masterKeyElement);

                    // Replace the masterKey with the encrypted version
                    masterKeyElement.ReplaceWith(XElement.Parse($"<encryptedSecret decryptorType=\"{encryptedMasterKey.DecryptorType.AssemblyQualifiedName}\" xmlns=\"http://schemas.asp.net/2015/03/dataProtection\">{encryptedMasterKey.EncryptedElement}</encryptedSecret>"));
                    
                    // Update the key
                    key.Xml = keyDoc.ToString(SaveOptions.DisableFormatting);

                    updatedKeysCount++;
                }
                else
                {
                    Console.WriteLine($"Key {key.Id} does not require encryption");
                }

            }
        }

        // Saving happens once, after every key has been examined, and is skipped when nothing
        // changed.
        if (updatedKeysCount > 0)
        {
            //Save changes to database
            await dbContext.SaveChangesAsync();
        }

        Console.WriteLine($"Updated {updatedKeysCount} keys. Please restart application in order for the changes to take effect.");
    }
}
