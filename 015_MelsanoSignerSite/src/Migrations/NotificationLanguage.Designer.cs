using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Melsano.Signer.Site.Entities;
#nullable disable

namespace Melsano.Signer.Site.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20251001213939_NotificationLanguage")]
    public partial class NotificationLanguage : Migration
    {
        public NotificationLanguage() 
        {
        }
    }//class
}//ns
