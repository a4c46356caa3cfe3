using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Melsano.Signer.Site.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261030145341_DocumentHasDetectedPreExistingSignatures")]
    public partial class DocumentHasDetectedPreExistingSignatures : Migration
    {
    }
}
