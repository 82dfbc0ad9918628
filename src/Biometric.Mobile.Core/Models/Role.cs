/*
 * Employee role in a network, built only through Create, which rejects an empty id or network id;
 * Name may stay null.
 */
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.Core.Models;

public class Role
{
    public Guid Id { get; private set; }
    public string? Name { get; private set; }
    public bool IsMain { get; private set; }
    public Guid NetworkId { get; private set; }

    /// <summary>
    /// Private, so a Role exists only after Create's checks.
    /// </summary>
    private Role()
    {
    }

    public static Result<Role> Create(Guid id, string? name, bool isMain, Guid networkId)
    {
        if (id == Guid.Empty || networkId == Guid.Empty)
            return Result.Failure<Role>("Role ids must not be empty");

        return new Role { Id = id, Name = name, IsMain = isMain, NetworkId = networkId };
    }

    public override string ToString() => $"Role {Name} ({Id}), main {IsMain}, network {NetworkId}";
}
