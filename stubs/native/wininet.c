/* Stand-in for wininet.dll, which this host lacks: there is no browser cache here, so every URL
 * answers as one with no cache entry. */
#define ERROR_FILE_NOT_FOUND 2

int GetUrlCacheEntryInfo(const char *url, void *info, unsigned int *size)
{
    (void)url; (void)info;
    if (size)
        *size = 0;
    return 0;
}

int DeleteUrlCacheEntry(const char *url)
{
    (void)url;
    return 0;
}
