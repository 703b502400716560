/*
 * Stand-in for DiscoveryServer.ExtC.dll, the device maker's native discovery library that
 * 001_TorbetorDiscovery (Torbetor.Discovery.Server.NativeMethods) calls. The real library finds
 * the devices on the LAN and changes their IP settings and host names; here the devices are the
 * lines of a file named by DISCOVERY_STUB_DEVICES, one device signature a line (the JSON that
 * DiscoverySignatureDto reads). Unset means a LAN with no devices. Changes are kept in memory.
 * Replies come from a short-lived thread after the call returns, as network replies would.
 * Built with gcc into libDiscoveryServer.ExtC.so by Torbetor.Discovery.csproj; Mono finds it
 * through the dllmap in 001's App.config. On Linux x86-64/Arm64 stdcall is the default convention.
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef void (*event_cb)(const char *json);

enum { OK, E_NOT_INIT, E_NOT_STARTED, E_ARG, E_FILE, E_LOG_LEVEL, E_THREAD };
static const char *messages[] = { "Success", "Library not initialized", "Server not started",
    "Invalid argument", "Cannot read the device file named by DISCOVERY_STUB_DEVICES",
    "Invalid log level", "Cannot start the reply thread" };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t idle = PTHREAD_COND_INITIALIZER;
static int initialized, started, pending;
static event_cb on_signature, on_hello, on_bye;
static char **devices;
static int device_count;

static void clear(void)
{
    for (int i = 0; i < device_count; i++)
        free(devices[i]);
    free(devices);
    devices = NULL;
    device_count = 0;
}

static int load(void)
{
    const char *path = getenv("DISCOVERY_STUB_DEVICES");
    if (!path || !*path)
        return OK;
    FILE *f = fopen(path, "r");
    if (!f)
        return E_FILE;
    char *line = NULL;
    size_t cap = 0;
    ssize_t n;
    while ((n = getline(&line, &cap, f)) > 0) {
        while (n > 0 && (line[n - 1] == '\n' || line[n - 1] == '\r' || line[n - 1] == ' '))
            line[--n] = 0;
        if (n == 0)
            continue;
        devices = realloc(devices, (device_count + 1) * sizeof *devices);
        devices[device_count++] = strdup(line);
    }
    free(line);
    fclose(f);
    return OK;
}

/* End of the JSON value starting at v (a string, or a bare token such as null or a number). */
static const char *value_end(const char *v)
{
    if (*v != '"')
        return v + strcspn(v, ",}] \t\r\n");
    for (v++; *v && *v != '"'; v++)
        if (*v == '\\' && v[1])
            v++;
    return *v ? v + 1 : v;
}

/* Next value of "key" in [from, to), or NULL. */
static const char *find_key(const char *from, const char *to, const char *key)
{
    size_t len = strlen(key);
    for (const char *p = from; (p = strstr(p, "\"")) && p < to; p = value_end(p)) {
        const char *q = p + 1 + len;
        if (strncmp(p + 1, key, len) == 0 && *q == '"') {
            q += 1 + strspn(q + 1, " \t");
            if (*q == ':')
                return q + 1 + strspn(q + 1, " \t");
        }
    }
    return NULL;
}

/* Whether the string value at v equals s (case-insensitive, for MAC addresses). */
static int value_is(const char *v, const char *s)
{
    size_t len = strlen(s);
    return *v == '"' && strncasecmp(v + 1, s, len) == 0 && v[len + 1] == '"';
}

/* The value of key in [from, to) as a new string (quotes kept), or NULL. */
static char *value_copy(const char *from, const char *to, const char *key)
{
    const char *v = find_key(from, to, key);
    return v ? strndup(v, value_end(v) - v) : NULL;
}

/* Replaces the value at v in *line by json; returns the offset just past the new value. */
static size_t replace_value(char **line, const char *v, const char *json)
{
    size_t at = v - *line, old = value_end(v) - v, len = strlen(json), rest = strlen(v + old);
    char *s = malloc(at + len + rest + 1);
    memcpy(s, *line, at);
    memcpy(s + at, json, len);
    memcpy(s + at + len, v + old, rest + 1);
    free(*line);
    *line = s;
    return at + len;
}

static char *quote(const char *text)
{
    char *s = malloc(2 * strlen(text) + 3), *d = s;
    *d++ = '"';
    for (; *text; text++) {
        if (*text == '"' || *text == '\\')
            *d++ = '\\';
        *d++ = *text;
    }
    strcpy(d, "\"");
    return s;
}

/* Index of the first device with a NIC whose key equals value, or -1. */
static int find_device(const char *key, const char *value)
{
    for (int i = 0; i < device_count; i++) {
        const char *end = devices[i] + strlen(devices[i]);
        for (const char *v = devices[i]; (v = find_key(v, end, key)); v = value_end(v))
            if (value_is(v, value))
                return i;
    }
    return -1;
}

struct reply { event_cb cb; int count; char **json; };

static void *send_replies(void *arg)
{
    struct reply *r = arg;
    for (int i = 0; i < r->count; i++) {
        if (r->cb)
            r->cb(r->json[i]);
        free(r->json[i]);
    }
    free(r->json);
    free(r);
    pthread_mutex_lock(&lock);
    if (--pending == 0)
        pthread_cond_broadcast(&idle);
    pthread_mutex_unlock(&lock);
    return NULL;
}

/* Called with the lock held: sends copies of the devices listed in index (count of them). */
static int reply(event_cb cb, const int *index, int count)
{
    if (count == 0)
        return OK;
    struct reply *r = malloc(sizeof *r);
    r->cb = cb;
    r->count = count;
    r->json = malloc(count * sizeof *r->json);
    for (int i = 0; i < count; i++)
        r->json[i] = strdup(devices[index[i]]);
    pthread_t t;
    pthread_attr_t attr;
    pthread_attr_init(&attr);
    pthread_attr_setdetachstate(&attr, PTHREAD_CREATE_DETACHED);
    int failed = pthread_create(&t, &attr, send_replies, r);
    pthread_attr_destroy(&attr);
    if (failed) {
        for (int i = 0; i < count; i++)
            free(r->json[i]);
        free(r->json);
        free(r);
        return E_THREAD;
    }
    pending++;
    return OK;
}

static int ready(void)
{
    return !initialized ? E_NOT_INIT : !started ? E_NOT_STARTED : OK;
}

int Initialize(const char *logFilePath, int logLevel)
{
    if (logLevel < 1 || logLevel > 3)
        return E_LOG_LEVEL;
    pthread_mutex_lock(&lock);
    clear();
    int status = load();
    initialized = status == OK;
    pthread_mutex_unlock(&lock);
    return status;
}

int Terminate(void)
{
    pthread_mutex_lock(&lock);
    while (pending > 0)
        pthread_cond_wait(&idle, &lock);
    clear();
    on_signature = on_hello = on_bye = NULL;
    initialized = started = 0;
    pthread_mutex_unlock(&lock);
    return OK;
}

static int set_started(int value)
{
    pthread_mutex_lock(&lock);
    int status = initialized ? OK : E_NOT_INIT;
    if (status == OK)
        started = value;
    pthread_mutex_unlock(&lock);
    return status;
}

int StartServer(void) { return set_started(1); }

int StopServer(void) { return set_started(0); }

/* The marshaller frees the returned text with free() under Mono. */
char *GetErrorMessage(int errorCode)
{
    if (errorCode < 0 || errorCode >= (int)(sizeof messages / sizeof *messages))
        return strdup("Unknown error");
    return strdup(messages[errorCode]);
}

static int set_callback(event_cb *slot, event_cb cb)
{
    pthread_mutex_lock(&lock);
    int status = initialized ? OK : E_NOT_INIT;
    if (status == OK)
        *slot = cb;
    pthread_mutex_unlock(&lock);
    return status;
}

int SetClientSignatureReceivedEventCallBack(event_cb cb) { return set_callback(&on_signature, cb); }

int SetHelloMessageReceivedEventCallBack(event_cb cb) { return set_callback(&on_hello, cb); }

int SetByeMessageReceivedEventCallBack(event_cb cb) { return set_callback(&on_bye, cb); }

int InitBroadcastProvider(const char *jsonAddresses)
{
    if (!jsonAddresses || jsonAddresses[strspn(jsonAddresses, " ")] != '[')
        return E_ARG;
    pthread_mutex_lock(&lock);
    int status = initialized ? OK : E_NOT_INIT;
    pthread_mutex_unlock(&lock);
    return status;
}

int SetMinCompatibleVersion(const char *version)
{
    if (!version)
        return E_ARG;
    pthread_mutex_lock(&lock);
    int status = initialized ? OK : E_NOT_INIT;
    pthread_mutex_unlock(&lock);
    return status;
}

int Discover(void)
{
    pthread_mutex_lock(&lock);
    int status = ready();
    if (status == OK) {
        int *all = malloc((device_count + 1) * sizeof *all);
        for (int i = 0; i < device_count; i++)
            all[i] = i;
        status = reply(on_hello, all, device_count);
        free(all);
    }
    pthread_mutex_unlock(&lock);
    return status;
}

/* Sends the signature of the device whose NIC has key == value; nothing when none has. */
static int reach(const char *key, const char *value)
{
    if (!value)
        return E_ARG;
    pthread_mutex_lock(&lock);
    int status = ready(), i = status == OK ? find_device(key, value) : -1;
    if (i >= 0)
        status = reply(on_signature, &i, 1);
    pthread_mutex_unlock(&lock);
    return status;
}

int RefreshClient(const char *macAddress) { return reach("MACAddress", macAddress); }

int ReachClient(const char *destIPAddress) { return reach("IPAddress", destIPAddress); }

static int rename_device(const char *hostName, const char *key, const char *value)
{
    if (!hostName || !value)
        return E_ARG;
    pthread_mutex_lock(&lock);
    int status = ready(), i = status == OK ? find_device(key, value) : -1;
    const char *v = i >= 0 ? find_key(devices[i], devices[i] + strlen(devices[i]), "HostName") : NULL;
    if (v) {
        char *name = quote(hostName);
        replace_value(&devices[i], v, name);
        free(name);
        status = reply(on_signature, &i, 1);
    }
    pthread_mutex_unlock(&lock);
    return status;
}

int ChangeClientsHostName(const char *hostName, const char *macAddress)
{
    return rename_device(hostName, "MACAddress", macAddress);
}

int ChangeClientsHostNameWithIP(const char *hostName, const char *ipAddress)
{
    return rename_device(hostName, "IPAddress", ipAddress);
}

/* nicsConfigsJSON: an array of NICs; each names its device's NIC by MACAddress and gives the
 * new IPAddress, SubNetMask, DefaultGateway and MTU (null leaves one as it is). */
int ChangeClientsIPConfigurations(const char *nicsConfigsJSON)
{
    static const char *keys[] = { "IPAddress", "SubNetMask", "DefaultGateway", "MTU" };
    if (!nicsConfigsJSON || nicsConfigsJSON[strspn(nicsConfigsJSON, " ")] != '[')
        return E_ARG;
    pthread_mutex_lock(&lock);
    int status = ready();
    int *changed = calloc(device_count + 1, sizeof *changed), count = 0;
    char *hit = calloc(device_count + 1, 1);
    for (const char *nic = nicsConfigsJSON; status == OK && (nic = strchr(nic, '{')); ) {
        const char *nic_end = nic;
        while (*nic_end && *nic_end != '}')
            nic_end = *nic_end == '"' ? value_end(nic_end) : nic_end + 1;
        char *mac = value_copy(nic, nic_end, "MACAddress");
        if (mac && *mac == '"') {
            mac[strlen(mac) - 1] = 0;
            int i = find_device("MACAddress", mac + 1);
            /* Every NIC object of the device with this MAC (in NICs and SourceNIC) changes. */
            for (size_t at = 0; i >= 0; ) {
                const char *end = devices[i] + strlen(devices[i]);
                const char *v = find_key(devices[i] + at, end, "MACAddress");
                if (!v)
                    break;
                at = value_end(v) - devices[i];
                if (!value_is(v, mac + 1))
                    continue;
                size_t start = v - devices[i];
                while (start > 0 && devices[i][start] != '{')
                    start--;
                for (int k = 0; k < 4; k++) {
                    char *json = value_copy(nic, nic_end, keys[k]);
                    size_t stop = strcspn(devices[i] + start, "}") + start;
                    const char *old = find_key(devices[i] + start, devices[i] + stop, keys[k]);
                    if (json && strcmp(json, "null") != 0 && old)
                        replace_value(&devices[i], old, json);
                    free(json);
                }
                at = strcspn(devices[i] + start, "}") + start;
                hit[i] = 1;
            }
        }
        free(mac);
        nic = *nic_end ? nic_end + 1 : nic_end;
    }
    for (int i = 0; i < device_count; i++)
        if (hit[i])
            changed[count++] = i;
    if (status == OK)
        status = reply(on_signature, changed, count);
    free(changed);
    free(hit);
    pthread_mutex_unlock(&lock);
    return status;
}
