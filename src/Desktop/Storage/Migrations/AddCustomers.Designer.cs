using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Desktop.Storage.Migrations
{
    [DbContext(typeof(StorageContext))]
    [Migration("20261213135642_AddCustomers")]
    partial class AddCustomers
    {
    }
}
