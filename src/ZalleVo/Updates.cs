/*
 * Declares the data for a published client release, with its download address, SHA-256 hash and
 * size, and for an update plan.
 */
using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;

namespace ZalleVo;

public record ClientRelease(string Version, string DownloadUrl, string Sha256, long Size, string Notes);

public record UpdatePlan(string InstallDirectory, string StageDirectory, string BackupDirectory, int ParentId,
    string ReadyFile);
