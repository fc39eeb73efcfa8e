/*
 * Stand-in for the Windows host's Fusion.dll: a plain replacement, not the host's code, holding
 * only what src/Gac.cs calls: CreateAssemblyNameObject, CreateAssemblyEnum and COM objects with
 * the IAssemblyEnum and IAssemblyName vtables in the order Gac.cs declares them (IUnknown first).
 * Built as libFusion.so beside the library, where Mono finds it for DllImport("Fusion.dll").
 *
 * The cache enumerated is Mono's GAC: each root of MONO_GAC_PREFIX (<prefix>/lib/mono/gac), then
 * the running runtime's own (<mono_assembly_getrootdir()>/mono/gac), laid out as
 * <gac>/<Name>/<Version>_<Culture>_<PublicKeyToken>/<Name>.dll. Mono's GAC keeps no processor
 * architecture, so display names carry none. Strings are UTF-16, as Mono marshals LPWStr.
 */
#include <dirent.h>
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

typedef int32_t HRESULT;
#define S_OK 0
#define S_FALSE 1
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define E_NOT_SUFFICIENT_BUFFER ((HRESULT)0x8007007A)

#define CANOF_PARSE_DISPLAY_NAME 0x1u
#define ASM_CACHE_GAC 0x2u
#define ASM_DISPLAYF_VERSION 0x01u
#define ASM_DISPLAYF_CULTURE 0x02u
#define ASM_DISPLAYF_PUBLIC_KEY_TOKEN 0x04u

typedef struct
{
    uint32_t data1;
    uint16_t data2, data3;
    uint8_t data4[8];
} GUID;

static const GUID IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IAssemblyName = { 0xCD193BC0, 0xB4BC, 0x11D2, { 0x98, 0x33, 0x00, 0xC0, 0x4F, 0xC3, 0x1D, 0x2E } };
static const GUID IID_IAssemblyEnum = { 0x21B8916C, 0xF28E, 0x11D2, { 0xA4, 0x73, 0x00, 0xC0, 0x4F, 0x8E, 0xF4, 0x48 } };

/* ---- names ---- */

typedef struct Name Name;
typedef struct
{
    HRESULT (*QueryInterface)(Name *self, const GUID *iid, void **object);
    uint32_t (*AddRef)(Name *self);
    uint32_t (*Release)(Name *self);
    HRESULT (*SetProperty)(Name *self, uint32_t id, void *property, uint32_t size);
    HRESULT (*GetProperty)(Name *self, uint32_t id, void *property, uint32_t *size);
    HRESULT (*Finalize)(Name *self);
    HRESULT (*GetDisplayName)(Name *self, uint16_t *buffer, uint32_t *size, uint32_t flags);
    HRESULT (*Reserved)(Name *self, void *iid, void *r1, void *r2, uint16_t *r3, int64_t r4, void *r5, uint32_t r6, void **r7);
    HRESULT (*GetName)(Name *self, uint32_t *size, uint16_t *buffer);
    HRESULT (*GetVersion)(Name *self, uint32_t *high, uint32_t *low);
    HRESULT (*IsEqual)(Name *self, Name *other, uint32_t flags);
    HRESULT (*Clone)(Name *self, Name **name);
} NameVtbl;

/* Text is UTF-8 here and turned into UTF-16 on the way out. A search name leaves unset parts
 * NULL (version: has_version 0), which match anything; culture "" is neutral, token "" is null. */
struct Name
{
    const NameVtbl *vtbl;
    uint32_t refs;
    char *name;
    int has_version;
    unsigned version[4];
    char *culture;
    char *token;
};

static void name_free(Name *n)
{
    free(n->name);
    free(n->culture);
    free(n->token);
    free(n);
}

static int iid_equal(const GUID *a, const GUID *b)
{
    return memcmp(a, b, sizeof(GUID)) == 0;
}

static HRESULT name_query(Name *self, const GUID *iid, void **object)
{
    if (!object)
        return E_POINTER;
    if (iid_equal(iid, &IID_IUnknown) || iid_equal(iid, &IID_IAssemblyName))
    {
        self->vtbl->AddRef(self);
        *object = self;
        return S_OK;
    }
    *object = NULL;
    return E_NOINTERFACE;
}

static uint32_t name_addref(Name *self)
{
    return __atomic_add_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
}

static uint32_t name_release(Name *self)
{
    uint32_t refs = __atomic_sub_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
    if (refs == 0)
        name_free(self);
    return refs;
}

static HRESULT name_not_called(void)
{
    return E_NOTIMPL;
}

/* Copies UTF-8 text into a UTF-16 buffer of *size characters; *size becomes the characters
 * needed, the terminating null included. */
static HRESULT put_utf16(const char *text, uint16_t *buffer, uint32_t *size)
{
    if (!size)
        return E_POINTER;
    uint16_t *wide = malloc((strlen(text) + 1) * sizeof(uint16_t) * 2);
    if (!wide)
        return E_OUTOFMEMORY;
    uint32_t n = 0;
    const unsigned char *p = (const unsigned char *)text;
    while (*p)
    {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more)
            c &= 0x3F >> more;
        while (more-- > 0 && (*p & 0xC0) == 0x80)
            c = (c << 6) | (*p++ & 0x3F);
        if (c >= 0x10000)
        {
            wide[n++] = (uint16_t)(0xD800 + ((c - 0x10000) >> 10));
            wide[n++] = (uint16_t)(0xDC00 + ((c - 0x10000) & 0x3FF));
        }
        else
            wide[n++] = (uint16_t)c;
    }
    wide[n++] = 0;
    HRESULT hr = S_OK;
    if (!buffer || *size < n)
        hr = E_NOT_SUFFICIENT_BUFFER;
    else
        memcpy(buffer, wide, n * sizeof(uint16_t));
    *size = n;
    free(wide);
    return hr;
}

static HRESULT name_display(Name *self, uint16_t *buffer, uint32_t *size, uint32_t flags)
{
    char text[1024];
    int n = snprintf(text, sizeof text, "%s", self->name);
    if ((flags & ASM_DISPLAYF_VERSION) && self->has_version)
        n += snprintf(text + n, sizeof text - n, ", Version=%u.%u.%u.%u", self->version[0], self->version[1], self->version[2], self->version[3]);
    if ((flags & ASM_DISPLAYF_CULTURE) && self->culture)
        n += snprintf(text + n, sizeof text - n, ", Culture=%s", *self->culture ? self->culture : "neutral");
    if ((flags & ASM_DISPLAYF_PUBLIC_KEY_TOKEN) && self->token)
        n += snprintf(text + n, sizeof text - n, ", PublicKeyToken=%s", *self->token ? self->token : "null");
    if (n >= (int)sizeof text)
        return E_INVALIDARG;
    return put_utf16(text, buffer, size);
}

static HRESULT name_name(Name *self, uint32_t *size, uint16_t *buffer)
{
    return put_utf16(self->name, buffer, size);
}

static HRESULT name_version(Name *self, uint32_t *high, uint32_t *low)
{
    if (!high || !low)
        return E_POINTER;
    if (!self->has_version)
        return E_INVALIDARG;
    *high = (self->version[0] << 16) | self->version[1];
    *low = (self->version[2] << 16) | self->version[3];
    return S_OK;
}

static const NameVtbl name_vtbl = {
    name_query, name_addref, name_release,
    (void *)name_not_called, (void *)name_not_called, (void *)name_not_called,
    name_display,
    (void *)name_not_called,
    name_name, name_version,
    (void *)name_not_called, (void *)name_not_called,
};

static Name *name_new(const char *name, size_t length)
{
    Name *n = calloc(1, sizeof(Name));
    if (!n)
        return NULL;
    n->vtbl = &name_vtbl;
    n->refs = 1;
    n->name = strndup(name, length);
    if (!n->name)
    {
        free(n);
        return NULL;
    }
    return n;
}

static int parse_version(const char *text, unsigned version[4])
{
    char end;
    return sscanf(text, "%u.%u.%u.%u%c", &version[0], &version[1], &version[2], &version[3], &end) == 4
        && version[0] < 65536 && version[1] < 65536 && version[2] < 65536 && version[3] < 65536;
}

static char *trim(char *text)
{
    while (*text == ' ' || *text == '\t')
        ++text;
    size_t n = strlen(text);
    while (n > 0 && (text[n - 1] == ' ' || text[n - 1] == '\t'))
        text[--n] = 0;
    return text;
}

/* "Name" or, with CANOF_PARSE_DISPLAY_NAME, "Name, Version=..., Culture=..., PublicKeyToken=..."
 * (other keys are accepted and ignored). */
static Name *name_parse(char *text, uint32_t flags)
{
    if (!(flags & CANOF_PARSE_DISPLAY_NAME))
    {
        char *name = trim(text);
        return *name ? name_new(name, strlen(name)) : NULL;
    }
    char *rest = text;
    char *name = trim(strsep(&rest, ","));
    if (!*name)
        return NULL;
    Name *n = name_new(name, strlen(name));
    if (!n)
        return NULL;
    char *part;
    while ((part = strsep(&rest, ",")) != NULL)
    {
        char *value = strchr(part, '=');
        if (!value)
            goto bad;
        *value++ = 0;
        char *key = trim(part);
        value = trim(value);
        if (strcasecmp(key, "Version") == 0)
        {
            if (!parse_version(value, n->version))
                goto bad;
            n->has_version = 1;
        }
        else if (strcasecmp(key, "Culture") == 0)
        {
            free(n->culture);
            n->culture = strdup(strcasecmp(value, "neutral") == 0 ? "" : value);
        }
        else if (strcasecmp(key, "PublicKeyToken") == 0)
        {
            free(n->token);
            n->token = strdup(strcasecmp(value, "null") == 0 ? "" : value);
        }
    }
    return n;
bad:
    name_free(n);
    return NULL;
}

/* ---- enumeration ---- */

typedef struct Enum Enum;
typedef struct
{
    HRESULT (*QueryInterface)(Enum *self, const GUID *iid, void **object);
    uint32_t (*AddRef)(Enum *self);
    uint32_t (*Release)(Enum *self);
    HRESULT (*GetNextAssembly)(Enum *self, void *reserved, Name **name, uint32_t flags);
    HRESULT (*Reset)(Enum *self);
    HRESULT (*Clone)(Enum *self, Enum **clone);
} EnumVtbl;

struct Enum
{
    const EnumVtbl *vtbl;
    uint32_t refs;
    Name **entries;
    size_t count, capacity, next;
};

static void enum_free(Enum *e)
{
    for (size_t i = 0; i < e->count; ++i)
        name_release(e->entries[i]);
    free(e->entries);
    free(e);
}

static HRESULT enum_query(Enum *self, const GUID *iid, void **object)
{
    if (!object)
        return E_POINTER;
    if (iid_equal(iid, &IID_IUnknown) || iid_equal(iid, &IID_IAssemblyEnum))
    {
        self->vtbl->AddRef(self);
        *object = self;
        return S_OK;
    }
    *object = NULL;
    return E_NOINTERFACE;
}

static uint32_t enum_addref(Enum *self)
{
    return __atomic_add_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
}

static uint32_t enum_release(Enum *self)
{
    uint32_t refs = __atomic_sub_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
    if (refs == 0)
        enum_free(self);
    return refs;
}

/* Hands out the next entry, which the caller releases; S_FALSE and NULL at the end. */
static HRESULT enum_next(Enum *self, void *reserved, Name **name, uint32_t flags)
{
    (void)reserved;
    (void)flags;
    if (!name)
        return E_POINTER;
    if (self->next >= self->count)
    {
        *name = NULL;
        return S_FALSE;
    }
    *name = self->entries[self->next++];
    name_addref(*name);
    return S_OK;
}

static HRESULT enum_reset(Enum *self)
{
    self->next = 0;
    return S_OK;
}

static HRESULT enum_not_called(void)
{
    return E_NOTIMPL;
}

static const EnumVtbl enum_vtbl = { enum_query, enum_addref, enum_release, enum_next, enum_reset, (void *)enum_not_called };

static int enum_add(Enum *e, Name *n)
{
    if (e->count == e->capacity)
    {
        size_t capacity = e->capacity ? e->capacity * 2 : 16;
        Name **entries = realloc(e->entries, capacity * sizeof(Name *));
        if (!entries)
            return 0;
        e->entries = entries;
        e->capacity = capacity;
    }
    e->entries[e->count++] = n;
    return 1;
}

/* Adds <gac>/<Name>/<Version>_<Culture>_<Token>/<Name>.dll for each Name matching search. */
static int scan_gac(Enum *e, const char *gac, const Name *search)
{
    DIR *names = opendir(gac);
    if (!names)
        return 1;
    struct dirent *name;
    int ok = 1;
    while (ok && (name = readdir(names)) != NULL)
    {
        if (name->d_name[0] == '.' || (search && strcasecmp(name->d_name, search->name) != 0))
            continue;
        char folder[4096];
        snprintf(folder, sizeof folder, "%s/%s", gac, name->d_name);
        DIR *versions = opendir(folder);
        if (!versions)
            continue;
        struct dirent *version;
        while (ok && (version = readdir(versions)) != NULL)
        {
            char path[4096];
            struct stat st;
            if (version->d_name[0] == '.')
                continue;
            if (snprintf(path, sizeof path, "%s/%s/%s.dll", folder, version->d_name, name->d_name) >= (int)sizeof path
                || stat(path, &st) != 0 || !S_ISREG(st.st_mode))
                continue;
            char *parts = strdup(version->d_name);
            if (!parts)
            {
                ok = 0;
                break;
            }
            char *rest = parts;
            char *number = strsep(&rest, "_");
            char *culture = strsep(&rest, "_");
            char *token = rest;
            Name *n = NULL;
            if (culture && token && !strchr(token, '_') && (n = name_new(name->d_name, strlen(name->d_name))) != NULL
                && parse_version(number, n->version))
            {
                n->has_version = 1;
                n->culture = strdup(culture);
                n->token = strdup(token);
                int match = n->culture && n->token;
                if (search && search->has_version)
                    match = match && memcmp(search->version, n->version, sizeof n->version) == 0;
                if (search && search->culture)
                    match = match && strcasecmp(search->culture, n->culture) == 0;
                if (search && search->token)
                    match = match && strcasecmp(search->token, n->token) == 0;
                if (match && enum_add(e, n))
                    n = NULL;
                else if (match)
                    ok = 0;
            }
            if (n)
                name_free(n);
            free(parts);
        }
        closedir(versions);
    }
    closedir(names);
    return ok;
}

HRESULT CreateAssemblyEnum(Enum **assemblyEnum, void *reserved, Name *name, uint32_t flags, void *reserved2)
{
    (void)reserved;
    (void)reserved2;
    if (!assemblyEnum)
        return E_POINTER;
    *assemblyEnum = NULL;
    /* Only the GAC is kept here, and only names made by CreateAssemblyNameObject filter it. */
    if (!(flags & ASM_CACHE_GAC) || (name && name->vtbl != &name_vtbl))
        return E_INVALIDARG;
    Enum *e = calloc(1, sizeof(Enum));
    if (!e)
        return E_OUTOFMEMORY;
    e->vtbl = &enum_vtbl;
    e->refs = 1;

    int ok = 1;
    char gac[4096];
    const char *prefixes = getenv("MONO_GAC_PREFIX");
    if (prefixes)
    {
        char *copy = strdup(prefixes);
        char *rest = copy;
        char *prefix;
        ok = copy != NULL;
        while (ok && (prefix = strsep(&rest, ":")) != NULL)
        {
            if (*prefix && snprintf(gac, sizeof gac, "%s/lib/mono/gac", prefix) < (int)sizeof gac)
                ok = scan_gac(e, gac, name);
        }
        free(copy);
    }
    /* The runtime's own GAC, from the Mono that loaded this library. */
    const char *(*rootdir)(void) = (const char *(*)(void))dlsym(RTLD_DEFAULT, "mono_assembly_getrootdir");
    if (ok && rootdir && rootdir() && snprintf(gac, sizeof gac, "%s/mono/gac", rootdir()) < (int)sizeof gac)
        ok = scan_gac(e, gac, name);
    if (!ok)
    {
        enum_free(e);
        return E_OUTOFMEMORY;
    }
    *assemblyEnum = e;
    return S_OK;
}

HRESULT CreateAssemblyNameObject(Name **assemblyName, const uint16_t *name, uint32_t flags, void *reserved)
{
    (void)reserved;
    if (!assemblyName)
        return E_POINTER;
    *assemblyName = NULL;
    if (!name)
        return E_INVALIDARG;
    /* UTF-16 to UTF-8. */
    size_t n = 0;
    while (name[n])
        ++n;
    char *text = malloc(n * 3 + 1);
    if (!text)
        return E_OUTOFMEMORY;
    char *out = text;
    for (size_t i = 0; i < n; ++i)
    {
        uint32_t c = name[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && name[i + 1] >= 0xDC00 && name[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (name[++i] - 0xDC00);
        if (c < 0x80)
            *out++ = (char)c;
        else if (c < 0x800)
        {
            *out++ = (char)(0xC0 | (c >> 6));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            *out++ = (char)(0xE0 | (c >> 12));
            *out++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            *out++ = (char)(0xF0 | (c >> 18));
            *out++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *out++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *out = 0;
    Name *result = name_parse(text, flags);
    free(text);
    if (!result)
        return E_INVALIDARG;
    *assemblyName = result;
    return S_OK;
}
