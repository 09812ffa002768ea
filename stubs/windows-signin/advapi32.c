/*
 * Stands in for: Windows sign-in, advapi32.dll's LogonUser (the one function the jobs call).
 * The account is the name after "DOMAIN\" (or before "@"); the sign-in succeeds when that local
 * Linux account exists and the password matches its shadow entry, and hands back the account's
 * uid as the logon token (Mono's WindowsIdentity(token) is then that user, and
 * WindowsPrincipal.IsInRole(name) its membership of the Linux group of that name). Mono passes
 * the strings as UTF-16 (CharSet.Unicode) and reads errno as the last error.
 * Built by stubs/webhost/start.sh as libadvapi32.so: gcc -shared -fPIC advapi32.c -lcrypt
 */
#include <crypt.h>
#include <errno.h>
#include <pwd.h>
#include <shadow.h>
#include <stdint.h>
#include <string.h>

#define ERROR_LOGON_FAILURE 1326

/* UTF-16 to UTF-8, cut at the buffer's end. */
static void to_utf8(const uint16_t *in, char *out, size_t size)
{
    size_t n = 0;
    for (; in && *in && n + 4 < size; in++) {
        uint32_t c = *in;
        if (c >= 0xD800 && c < 0xDC00 && in[1] >= 0xDC00 && in[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (*++in - 0xDC00);
        }
        if (c < 0x80) {
            out[n++] = (char)c;
        } else if (c < 0x800) {
            out[n++] = (char)(0xC0 | c >> 6);
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[n++] = (char)(0xE0 | c >> 12);
            out[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[n++] = (char)(0xF0 | c >> 18);
            out[n++] = (char)(0x80 | (c >> 12 & 0x3F));
            out[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = '\0';
}

int LogonUser(const uint16_t *user, const uint16_t *domain, const uint16_t *password,
              int logonType, int logonProvider, intptr_t *token)
{
    char name[256], secret[512];
    (void)domain;
    (void)logonType;
    (void)logonProvider;
    to_utf8(user, name, sizeof name);
    to_utf8(password, secret, sizeof secret);

    char *account = strrchr(name, '\\') ? strrchr(name, '\\') + 1 : name;
    char *at = strchr(account, '@');
    if (at) {
        *at = '\0';
    }

    struct passwd *pw = getpwnam(account);
    struct spwd *sp = getspnam(account);
    const char *hash = sp ? crypt(secret, sp->sp_pwdp) : NULL;
    if (!pw || !hash || strcmp(hash, sp->sp_pwdp) != 0) {
        *token = 0;
        errno = ERROR_LOGON_FAILURE;
        return 0;
    }

    *token = (intptr_t)pw->pw_uid;
    return 1;
}
