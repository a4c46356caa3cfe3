/*
 * Hashes the password given as the command's single argument with the registered ASP.NET Core
 * Identity password hasher and writes the hash to the console. The hasher's method takes a user,
 * so a fresh empty TUser is passed in.
 */
using Microsoft.AspNetCore.Identity;

namespace Melsano.Spa.Engine.Commands;

/// <summary>
/// Prints the hash of a root password, for the setting General:RootPasswordHash.
/// </summary>
[Command("hash-root-password", "Hashes a root password for the setting General:RootPasswordHash. Usage: hash-root-password <password>")]
public class HashRootPasswordCommand<TSubscription, TAgent, TUser, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles> : ICommand
    where TUser : class, new()
{
    private readonly IPasswordHasher<TUser> passwordHasher;

    public HashRootPasswordCommand(IPasswordHasher<TUser> passwordHasher)
    {
        this.passwordHasher = passwordHasher;
    }

    public Task RunAsync(List<string> args)
    {
        // Exactly one non-empty argument is required. No arguments, several arguments or an empty
        // string throw before anything is hashed.
        if (args.Count != 1 || string.IsNullOrEmpty(args[0]))
        {
            throw new ArgumentException("You must pass the password");
        }
        Console.WriteLine(passwordHasher.HashPassword(new TUser(), args[0]));
        return Task.CompletedTask;
    }
}
