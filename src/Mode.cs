/*
 * Install modes; Machine needs admin rights and Portable gets no shortcuts.
 */
namespace BrivaTia
{
    internal enum Mode
    {
        User = 0,
        Machine = 1,
        Portable = 2,
    }
}
