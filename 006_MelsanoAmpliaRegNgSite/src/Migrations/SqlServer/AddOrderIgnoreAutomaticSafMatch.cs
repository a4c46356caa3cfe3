using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.AmpliaRegNg.Site.Migrations.SqlServer
{
    /// <summary>
    /// Adiciona a configuração <see cref="Entities.OrderOptions.IgnoreAutomaticSafMatch"/>
    /// </summary>
    public partial class AddOrderIgnoreAutomaticSafMatch : Migration
    {
    }
}
