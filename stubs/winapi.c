/*
 * STAND-IN for the Windows API functions that SelraRex declares with DllImport (advapi32,
 * kernel32, imagehlp). Built as libwinstandin.so and mapped by <dllmap> in SelraRex's App.config.
 * Strings arrive as 8-bit char* (Mono marshals VBByRefStr and CharSet.Auto as ANSI here).
 *
 * Registry: $WINDOWS_STANDIN/registry.reg in .reg text form ("[KEY]" lines, "name"="text",
 * "name"=dword:0000000a), read at the first call and written back after each RegSetValueEx.
 * The view is a 32-bit process's: opened from HKEY_LOCAL_MACHINE without KEY_WOW64_64KEY,
 * SOFTWARE\X is SOFTWARE\Wow6432Node\X. RegLoadKey mounts a hive file under HKEY_USERS\<name>;
 * its keys are written relative to the hive root ("[SOFTWARE\Microsoft\...]").
 * INI: GetPrivateProfileStringA / WritePrivateProfileStringA on INI files.
 * Privileges and handles: the calls succeed. Paths with backslashes are taken as '/' paths.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define KEY_WOW64_64KEY 0x100
#define REG_SZ 1
#define REG_DWORD 4

typedef struct { char *name; int type; unsigned char *data; int size; } Value;
typedef struct { char *path; char *hive; Value *values; int count; } Key;

static Key *keys;
static int nkeys;
static int loaded;
static char *handles[4096];

static char *dupn(const char *s, size_t n) { char *r = malloc(n + 1); memcpy(r, s, n); r[n] = 0; return r; }
static char *dup(const char *s) { return dupn(s, strlen(s)); }

static void unix_path(char *p) { for (; *p; p++) if (*p == '\\') *p = '/'; }

static const char *root_name(long h)
{
    switch ((unsigned int)h) {
    case 0x80000000u: return "HKEY_CLASSES_ROOT";
    case 0x80000001u: return "HKEY_CURRENT_USER";
    case 0x80000002u: return "HKEY_LOCAL_MACHINE";
    case 0x80000003u: return "HKEY_USERS";
    }
    return NULL;
}

static Key *find_key(const char *path)
{
    for (int i = 0; i < nkeys; i++)
        if (strcasecmp(keys[i].path, path) == 0) return &keys[i];
    return NULL;
}

static Key *add_key(const char *path, const char *hive)
{
    Key *k = find_key(path);
    if (k) return k;
    keys = realloc(keys, sizeof(Key) * (nkeys + 1));
    k = &keys[nkeys++];
    k->path = dup(path); k->hive = hive ? dup(hive) : NULL; k->values = NULL; k->count = 0;
    return k;
}

static Value *find_value(Key *k, const char *name)
{
    for (int i = 0; i < k->count; i++)
        if (strcasecmp(k->values[i].name, name) == 0) return &k->values[i];
    return NULL;
}

static void set_value(Key *k, const char *name, int type, const void *data, int size)
{
    Value *v = find_value(k, name);
    if (!v) {
        k->values = realloc(k->values, sizeof(Value) * (k->count + 1));
        v = &k->values[k->count++];
        v->name = dup(name);
    } else free(v->data);
    v->type = type; v->size = size;
    v->data = malloc(size + 1); memcpy(v->data, data, size); v->data[size] = 0;
}

/* Reads .reg text; keys are put under prefix (NULL: the paths are full). */
static int read_reg(const char *file, const char *prefix, const char *hive)
{
    FILE *f = fopen(file, "r");
    if (!f) return 0;
    char line[8192], path[4096];
    Key *k = NULL;
    while (fgets(line, sizeof line, f)) {
        size_t n = strlen(line);
        while (n && (line[n - 1] == '\n' || line[n - 1] == '\r')) line[--n] = 0;
        if (line[0] == '[' && n > 2 && line[n - 1] == ']') {
            line[n - 1] = 0;
            snprintf(path, sizeof path, "%s%s", prefix ? prefix : "", line + 1);
            k = add_key(path, hive);
        } else if (k && (line[0] == '"' || line[0] == '@')) {
            char name[1024] = "", *p = line;
            if (*p == '"') {
                char *q = name;
                for (p++; *p && *p != '"'; p++) { if (*p == '\\' && p[1]) p++; *q++ = *p; }
                *q = 0;
                if (*p) p++;
            } else p++;
            if (*p++ != '=') continue;
            if (*p == '"') {
                char *val = malloc(strlen(p) + 1), *q = val;
                for (p++; *p && *p != '"'; p++) { if (*p == '\\' && p[1]) p++; *q++ = *p; }
                *q = 0;
                set_value(k, name, REG_SZ, val, (int)strlen(val) + 1);
                free(val);
            } else if (strncasecmp(p, "dword:", 6) == 0) {
                unsigned int d = (unsigned int)strtoul(p + 6, NULL, 16);
                set_value(k, name, REG_DWORD, &d, 4);
            }
        }
    }
    fclose(f);
    return 1;
}

static const char *reg_file(void)
{
    static char file[4096];
    const char *dir = getenv("WINDOWS_STANDIN");
    snprintf(file, sizeof file, "%s/registry.reg", dir ? dir : ".");
    return file;
}

static void load(void)
{
    if (loaded) return;
    loaded = 1;
    read_reg(reg_file(), NULL, NULL);
}

static void put_escaped(FILE *f, const char *s)
{
    for (; *s; s++) { if (*s == '"' || *s == '\\') fputc('\\', f); fputc(*s, f); }
}

static void save(void)
{
    FILE *f = fopen(reg_file(), "w");
    if (!f) return;
    fputs("Windows Registry Editor Version 5.00\r\n\r\n", f);
    for (int i = 0; i < nkeys; i++) {
        if (keys[i].hive) continue;
        fprintf(f, "[%s]\r\n", keys[i].path);
        for (int j = 0; j < keys[i].count; j++) {
            Value *v = &keys[i].values[j];
            if (*v->name) { fputc('"', f); put_escaped(f, v->name); fputs("\"=", f); } else fputs("@=", f);
            if (v->type == REG_DWORD) fprintf(f, "dword:%08x\r\n", *(unsigned int *)v->data);
            else { fputc('"', f); put_escaped(f, (char *)v->data); fputs("\"\r\n", f); }
        }
        fputs("\r\n", f);
    }
    fclose(f);
}

static const char *handle_path(long h)
{
    const char *root = root_name(h);
    if (root) return root;
    return (h > 0 && h < 4096) ? handles[h] : NULL;
}

/* True when the key or one below it is in the registry. */
static int key_exists(const char *path)
{
    size_t n = strlen(path);
    if (!strchr(path, '\\')) return 1;
    for (int i = 0; i < nkeys; i++)
        if (strncasecmp(keys[i].path, path, n) == 0 && (keys[i].path[n] == 0 || keys[i].path[n] == '\\')) return 1;
    return 0;
}

int RegOpenKeyEx(long hKey, const char *subKey, int options, int sam, int *result)
{
    load();
    const char *base = handle_path(hKey);
    if (!base) return ERROR_INVALID_HANDLE;
    char path[4096];
    const char *sub = subKey ? subKey : "";
    if (root_name(hKey) && strcmp(base, "HKEY_LOCAL_MACHINE") == 0 && !(sam & KEY_WOW64_64KEY)
        && strncasecmp(sub, "SOFTWARE", 8) == 0 && (sub[8] == 0 || sub[8] == '\\')
        && strncasecmp(sub + 8, "\\Wow6432Node", 12) != 0)
        snprintf(path, sizeof path, "%s\\SOFTWARE\\Wow6432Node%s", base, sub + 8);
    else if (*sub)
        snprintf(path, sizeof path, "%s\\%s", base, sub);
    else
        snprintf(path, sizeof path, "%s", base);
    size_t n = strlen(path);
    while (n && path[n - 1] == '\\') path[--n] = 0;
    if (!key_exists(path)) return ERROR_FILE_NOT_FOUND;
    for (int h = 1; h < 4096; h++)
        if (!handles[h]) { handles[h] = dup(path); *result = h; return ERROR_SUCCESS; }
    return ERROR_MORE_DATA;
}

int RegCloseKey(long hKey)
{
    if (hKey > 0 && hKey < 4096 && handles[hKey]) { free(handles[hKey]); handles[hKey] = NULL; return ERROR_SUCCESS; }
    return root_name(hKey) ? ERROR_SUCCESS : ERROR_INVALID_HANDLE;
}

int RegQueryValueEx(long hKey, const char *name, int reserved, int *type, unsigned char *data, int *size)
{
    load();
    const char *path = handle_path(hKey);
    if (!path) return ERROR_INVALID_HANDLE;
    Key *k = find_key(path);
    Value *v = k ? find_value(k, name ? name : "") : NULL;
    if (!v) return ERROR_FILE_NOT_FOUND;
    if (type) *type = v->type;
    if (data && *size < v->size) { *size = v->size; return ERROR_MORE_DATA; }
    if (data) memcpy(data, v->data, v->size);
    *size = v->size;
    return ERROR_SUCCESS;
}

int RegSetValueEx(long hKey, const char *name, int reserved, long type, const unsigned char *data, long size)
{
    load();
    const char *path = handle_path(hKey);
    if (!path) return ERROR_INVALID_HANDLE;
    Key *k = add_key(path, NULL);
    if (type == REG_SZ || type == 2 || type == 7) {
        int n = 0;
        while (n < size && data[n]) n++;
        char *s = dupn((const char *)data, n);
        set_value(k, name ? name : "", (int)type, s, n + 1);
        free(s);
    } else
        set_value(k, name ? name : "", (int)type, data, (int)size);
    if (!k->hive) save();
    return ERROR_SUCCESS;
}

/* The index-th distinct child key name of path, in case-insensitive order. */
static int child(const char *path, int index, char *out, size_t outsize)
{
    size_t n = strlen(path);
    char **names = NULL;
    int count = 0;
    for (int i = 0; i < nkeys; i++) {
        const char *p = keys[i].path;
        if (strncasecmp(p, path, n) != 0 || p[n] != '\\') continue;
        const char *s = p + n + 1, *e = strchr(s, '\\');
        size_t len = e ? (size_t)(e - s) : strlen(s);
        int seen = 0;
        for (int j = 0; j < count; j++)
            if (strlen(names[j]) == len && strncasecmp(names[j], s, len) == 0) seen = 1;
        if (!seen) { names = realloc(names, sizeof(char *) * (count + 1)); names[count++] = dupn(s, len); }
    }
    int found = 0;
    if (index < count) {
        /* pick the index-th smallest */
        for (int a = 0; a < count; a++)
            for (int b = a + 1; b < count; b++)
                if (strcasecmp(names[a], names[b]) > 0) { char *t = names[a]; names[a] = names[b]; names[b] = t; }
        snprintf(out, outsize, "%s", names[index]);
        found = 1;
    }
    for (int j = 0; j < count; j++) free(names[j]);
    free(names);
    return found;
}

int RegEnumKeyEx(long hKey, int index, char *name, int *nameLen, void *r, void *c, void *cc, void *t)
{
    load();
    const char *path = handle_path(hKey);
    if (!path) return ERROR_INVALID_HANDLE;
    char buf[4096];
    if (!child(path, index, buf, sizeof buf)) return ERROR_NO_MORE_ITEMS;
    int len = (int)strlen(buf);
    if (*nameLen < len + 1) { *nameLen = len; return ERROR_MORE_DATA; }
    memcpy(name, buf, len + 1);
    *nameLen = len;
    return ERROR_SUCCESS;
}

int RegEnumValue(long hKey, int index, char *name, int *nameLen, void *r, int *type, unsigned char *data, int *size)
{
    load();
    const char *path = handle_path(hKey);
    Key *k = path ? find_key(path) : NULL;
    if (!k || index >= k->count) return ERROR_NO_MORE_ITEMS;
    Value *v = &k->values[index];
    int len = (int)strlen(v->name);
    if (*nameLen < len + 1) { *nameLen = len; return ERROR_MORE_DATA; }
    memcpy(name, v->name, len + 1);
    *nameLen = len;
    if (type) *type = v->type;
    if (data && size) { if (*size < v->size) { *size = v->size; return ERROR_MORE_DATA; } memcpy(data, v->data, v->size); }
    if (size) *size = v->size;
    return ERROR_SUCCESS;
}

int RegLoadKey(long hKey, const char *subKey, const char *file)
{
    load();
    if ((unsigned int)hKey != 0x80000003u || !subKey || !file) return ERROR_INVALID_HANDLE;
    char prefix[4096], path[4096];
    snprintf(prefix, sizeof prefix, "HKEY_USERS\\%s", subKey);
    if (find_key(prefix)) return 32; /* ERROR_SHARING_VIOLATION: already mounted */
    snprintf(path, sizeof path, "%s", file);
    unix_path(path);
    int before = nkeys;
    add_key(prefix, subKey);
    strcat(prefix, "\\");
    if (!read_reg(path, prefix, subKey)) { nkeys = before; return ERROR_FILE_NOT_FOUND; }
    return ERROR_SUCCESS;
}

int RegUnLoadKey(long hKey, const char *subKey)
{
    load();
    int removed = 0;
    for (int i = 0; i < nkeys;)
        if (subKey && keys[i].hive && strcasecmp(keys[i].hive, subKey) == 0) { keys[i] = keys[--nkeys]; removed = 1; }
        else i++;
    return removed ? ERROR_SUCCESS : ERROR_FILE_NOT_FOUND;
}

int LookupPrivilegeValue(const char *system, const char *name, unsigned int *luid)
{
    if (luid) { luid[0] = name ? (unsigned int)strlen(name) : 0; luid[1] = 0; }
    return 1;
}

int OpenProcessToken(void *process, int access, void **token) { *token = (void *)1; return 1; }
int AdjustTokenPrivileges(void *token, int disableAll, void *newState, int len, void *prev, void *retLen) { return 1; }
int CloseHandle(void *h) { return 1; }

/* INI files. */
static char **read_lines(const char *file, int *count)
{
    char path[4096], line[8192];
    char **lines = NULL;
    *count = 0;
    snprintf(path, sizeof path, "%s", file);
    unix_path(path);
    FILE *f = fopen(path, "r");
    if (!f) return NULL;
    while (fgets(line, sizeof line, f)) {
        size_t n = strlen(line);
        while (n && (line[n - 1] == '\n' || line[n - 1] == '\r')) line[--n] = 0;
        lines = realloc(lines, sizeof(char *) * (*count + 1));
        lines[(*count)++] = dup(line);
    }
    fclose(f);
    return lines;
}

static char *trim(char *s)
{
    while (isspace((unsigned char)*s)) s++;
    size_t n = strlen(s);
    while (n && isspace((unsigned char)s[n - 1])) s[--n] = 0;
    return s;
}

/* Section name of a "[name]" line, or NULL. */
static int is_section(const char *line, const char *section)
{
    char buf[8192];
    snprintf(buf, sizeof buf, "%s", line);
    char *s = trim(buf);
    size_t n = strlen(s);
    if (s[0] != '[' || s[n - 1] != ']') return 0;
    s[n - 1] = 0;
    return section == NULL || strcasecmp(trim(s + 1), section) == 0;
}

/* Value of "key=value" when the line holds that key, else NULL (into buf). */
static char *key_value(const char *line, const char *key, char *buf, size_t size)
{
    snprintf(buf, size, "%s", line);
    char *eq = strchr(buf, '=');
    if (!eq) return NULL;
    *eq = 0;
    if (strcasecmp(trim(buf), key) != 0) return NULL;
    return trim(eq + 1);
}

int GetPrivateProfileStringA(const char *section, const char *key, const char *def, char *out, int size, const char *file)
{
    int count = 0, in = 0;
    char **lines = read_lines(file, &count), buf[8192];
    const char *found = NULL;
    for (int i = 0; i < count && !found; i++) {
        if (is_section(lines[i], NULL)) { in = is_section(lines[i], section); continue; }
        if (in && key) found = key_value(lines[i], key, buf, sizeof buf);
    }
    char value[8192];
    snprintf(value, sizeof value, "%s", found ? found : (def ? def : ""));
    size_t n = strlen(value);
    if (n >= 2 && value[0] == '"' && value[n - 1] == '"') { memmove(value, value + 1, n - 2); value[n - 2] = 0; }
    for (int i = 0; i < count; i++) free(lines[i]);
    free(lines);
    if (size <= 0) return 0;
    n = strlen(value);
    if ((int)n > size - 1) n = size - 1;
    memcpy(out, value, n);
    out[n] = 0;
    return (int)n;
}

int WritePrivateProfileStringA(const char *section, const char *key, const char *value, const char *file)
{
    int count = 0, in = 0, sec = -1, done = 0;
    char **lines = read_lines(file, &count), buf[8192], path[4096];
    snprintf(path, sizeof path, "%s", file);
    unix_path(path);
    FILE *f = fopen(path, "w");
    if (!f || !section) return 0;
    for (int i = 0; i <= count; i++) {
        int end_of_section = (i == count) || is_section(lines[i], NULL);
        if (end_of_section && in && !done && key && value) { fprintf(f, "%s=%s\r\n", key, value); done = 1; }
        if (i == count) break;
        if (end_of_section) { in = is_section(lines[i], section); if (in) sec = i; }
        if (in && (!key || (key_value(lines[i], key, buf, sizeof buf) && !done))) {
            if (!key) continue;                       /* section deleted */
            if (value) fprintf(f, "%s=%s\r\n", key, value);
            done = 1;
            continue;
        }
        fprintf(f, "%s\r\n", lines[i]);
    }
    if (sec < 0 && key && value) fprintf(f, "[%s]\r\n%s=%s\r\n", section, key, value);
    fclose(f);
    for (int i = 0; i < count; i++) free(lines[i]);
    free(lines);
    return 1;
}

long MakeSureDirectoryPathExists(const char *dirPath)
{
    char path[4096];
    snprintf(path, sizeof path, "%s", dirPath);
    unix_path(path);
    char *last = strrchr(path, '/');
    if (!last) return 1;
    last[1] = 0;
    for (char *p = path + 1; *p; p++)
        if (*p == '/') { *p = 0; mkdir(path, 0755); *p = '/'; }
    return 1;
}
