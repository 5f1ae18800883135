using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace Desktop.Storage.Migrations
{
    [DbContext(typeof(StorageContext))]
    [Migration("20230220190406_Init")]
    public partial class Init : Migration
    {
    }
}
