/* Stand-in for Windows' shlwapi.dll: StrCmpLogicalW alone, built as libshlwapi.dll.so for Mono. */
#include <stddef.h>
#include <stdint.h>
#include <wctype.h>

static int isDigit(uint16_t c)
{
    return c >= '0' && c <= '9';
}

/* Compares two UTF-16 strings: runs of digits as numbers ("img2" < "img10"), letters without
   regard to case. Returns a negative number, 0 or a positive one. */
int StrCmpLogicalW(const uint16_t *x, const uint16_t *y)
{
    while (*x && *y)
    {
        if (isDigit(*x) && isDigit(*y))
        {
            const uint16_t *xStart, *yStart;
            size_t xLength, yLength;
            while (*x == '0') x++;
            while (*y == '0') y++;
            for (xStart = x; isDigit(*x); x++) ;
            for (yStart = y; isDigit(*y); y++) ;
            xLength = x - xStart;
            yLength = y - yStart;
            if (xLength != yLength)
                return xLength < yLength ? -1 : 1;
            for (; xStart < x; xStart++, yStart++)
                if (*xStart != *yStart)
                    return *xStart < *yStart ? -1 : 1;
        }
        else
        {
            wint_t a = towlower(*x++), b = towlower(*y++);
            if (a != b)
                return a < b ? -1 : 1;
        }
    }
    return (*x != 0) - (*y != 0);
}
