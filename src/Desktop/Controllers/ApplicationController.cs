/*
 * Answers two GET queries with booleans about path lengths. One measures the folder three levels
 * above the web root, and the other passes a file name to FSHelper.
 */
using Desktop.Electron;
using Desktop.Utilities;
using Microsoft.AspNetCore.Mvc;
using System.IO;


namespace Desktop.Controllers;

[Route("api/[controller]/[action]")]
[ApiController]
public class ApplicationController : Controller
{
    [HttpGet]
    public bool IsRootPathTooLong()
    {
        var parentDir1 = Directory.GetParent(ElectronWindow.WebEnv.WebRootPath);

        if (parentDir1 == null)
            return false;

        var parentDir2 = Directory.GetParent(parentDir1.FullName);

        if (parentDir2 == null)
            return false;

        // A missing ancestor at any level yields false. The null-conditional turns a missing third
        // parent into a null comparison, which is also false.
        return Directory.GetParent(parentDir2.FullName)?.FullName.Length > 138;
    }

    [HttpGet]
    public bool IsFileNameTooLong(string fileName)
    {
        return FSHelper.IsFileNameTooLong(fileName);
    }
}
