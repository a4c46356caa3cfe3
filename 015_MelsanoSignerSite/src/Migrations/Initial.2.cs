using Microsoft.EntityFrameworkCore.Migrations;

namespace Melsano.Signer.Site.Migrations
{
    public partial class Initial : Migration
    {
    }
}
