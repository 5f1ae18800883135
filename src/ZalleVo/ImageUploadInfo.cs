/*
 * Width, height, frame count and total decoded pixel count of an uploaded image.
 */
namespace ZalleVo;

public readonly record struct ImageUploadInfo(int Width, int Height, int Frames, long DecodedFramePixels);
