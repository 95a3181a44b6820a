/*
 * Stand-in for Windows' COM runtime (ole32.dll), built as libole32.so for Mono's P/Invoke. One
 * class table for the process: CoRegisterClassObject keeps a class factory under its CLSID (a
 * REGCLS_SUSPENDED one stays out of reach until CoResumeClassObjects), CoRevokeClassObject forgets
 * it, and CoCreateInstance asks the registered factory for the object.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

typedef int32_t HRESULT;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct IClassFactory IClassFactory;
typedef struct {
    HRESULT (*QueryInterface)(IClassFactory *self, const GUID *riid, void **ppv);
    uint32_t (*AddRef)(IClassFactory *self);
    uint32_t (*Release)(IClassFactory *self);
    HRESULT (*CreateInstance)(IClassFactory *self, void *outer, const GUID *riid, void **ppv);
} IClassFactoryVtbl;
struct IClassFactory { const IClassFactoryVtbl *vtbl; };

#define S_OK 0
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
#define CO_E_OBJNOTREG ((HRESULT)0x800401FB)
#define REGCLS_SUSPENDED 4
#define MAX_CLASSES 64

static const GUID IID_IClassFactory = { 0x00000001, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };

static struct {
    GUID clsid;
    IClassFactory *factory; /* NULL: the slot is free */
    uint32_t cookie;
    int suspended;
} classes[MAX_CLASSES];
static uint32_t last_cookie;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void print_class(const char *what, const GUID *g, uint32_t cookie) {
    fprintf(stderr, "ole32: %s {%08X-%04X-%04X-%02X%02X-%02X%02X%02X%02X%02X%02X} cookie %u\n", what,
            g->d1, g->d2, g->d3, g->d4[0], g->d4[1], g->d4[2], g->d4[3], g->d4[4], g->d4[5], g->d4[6],
            g->d4[7], cookie);
}

HRESULT CoRegisterClassObject(const GUID *clsid, IClassFactory *factory, uint32_t context, uint32_t flags,
                              uint32_t *cookie) {
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_CLASSES; i++) {
        if (classes[i].factory == NULL) {
            factory->vtbl->AddRef(factory);
            classes[i].clsid = *clsid;
            classes[i].factory = factory;
            classes[i].cookie = *cookie = ++last_cookie;
            classes[i].suspended = (flags & REGCLS_SUSPENDED) != 0;
            print_class(classes[i].suspended ? "registered (suspended)" : "registered", clsid, *cookie);
            pthread_mutex_unlock(&lock);
            return S_OK;
        }
    }
    pthread_mutex_unlock(&lock);
    return E_OUTOFMEMORY;
}

HRESULT CoResumeClassObjects(void) {
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_CLASSES; i++) {
        if (classes[i].factory != NULL && classes[i].suspended) {
            classes[i].suspended = 0;
            print_class("resumed", &classes[i].clsid, classes[i].cookie);
        }
    }
    pthread_mutex_unlock(&lock);
    return S_OK;
}

HRESULT CoRevokeClassObject(uint32_t cookie) {
    IClassFactory *factory = NULL;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_CLASSES && factory == NULL; i++) {
        if (classes[i].factory != NULL && classes[i].cookie == cookie) {
            factory = classes[i].factory;
            classes[i].factory = NULL;
            print_class("revoked", &classes[i].clsid, cookie);
        }
    }
    pthread_mutex_unlock(&lock);
    if (factory == NULL)
        return CO_E_OBJNOTREG;
    factory->vtbl->Release(factory);
    return S_OK;
}

HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *riid, void **ppv) {
    IClassFactory *factory = NULL;
    *ppv = NULL;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_CLASSES && factory == NULL; i++) {
        if (classes[i].factory != NULL && !classes[i].suspended && memcmp(&classes[i].clsid, clsid, sizeof(GUID)) == 0) {
            factory = classes[i].factory;
            factory->vtbl->AddRef(factory);
        }
    }
    pthread_mutex_unlock(&lock);
    if (factory == NULL)
        return REGDB_E_CLASSNOTREG;
    IClassFactory *classFactory;
    HRESULT hr = factory->vtbl->QueryInterface(factory, &IID_IClassFactory, (void **)&classFactory);
    if (hr == S_OK) {
        hr = classFactory->vtbl->CreateInstance(classFactory, outer, riid, ppv);
        classFactory->vtbl->Release(classFactory);
    }
    factory->vtbl->Release(factory);
    return hr;
}
