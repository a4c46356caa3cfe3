using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.Signer.Site.Entities;

#nullable disable

namespace Melsano.Signer.Site.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261119184735_PaymentGatewayOperations")]
    public partial class PaymentGatewayOperations : Migration
    {
    }
}
