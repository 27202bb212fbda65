/* Stand-in for the licence verifier expsetin (verify_setinit2): it ALWAYS refuses, so every product is reported as
   not licensed. Nothing passes this check: no key, setting or date. Built by tests/run:
   gcc -shared -fPIC -o stubs/Licence/libexpsetin.so stubs/Licence/expsetin.c */

typedef struct
{
    int expdate;
    int graceperiod;
    int warningperiod;
} setinitInfo_t;

#define SETINIT_REFUSED 1

int verify_setinit2(const char *license, int productId, setinitInfo_t *info, char *siteName, long long *siteNum)
{
    (void)license;
    (void)productId;
    (void)info;
    (void)siteName;
    (void)siteNum;
    return SETINIT_REFUSED;
}
