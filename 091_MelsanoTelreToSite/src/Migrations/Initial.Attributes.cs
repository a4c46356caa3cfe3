using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20201223024858_Initial")]
    public partial class Initial : Migration
    {
    }
}
