using Desktop.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Desktop.Storage.Migrations
{
    /// <inheritdoc />
    public partial class Init : Migration
    {
    }
}
