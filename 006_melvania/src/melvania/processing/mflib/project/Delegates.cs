/*
 * Delegates that map a file name to another and that produce temporary file names.
 */
namespace melvania.processing.mflib.project
{
    public delegate string ReplaceFileName(string fb);

    public delegate string TempFileNameGenerator();
}
