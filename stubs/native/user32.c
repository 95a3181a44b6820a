/*
 * Stand-in for Windows' thread message queues (user32.dll), built as libuser32.so for Mono's
 * P/Invoke. PostThreadMessage queues a message for a thread id; GetMessage waits for one for the
 * calling thread. There are no windows, so translating and dispatching do nothing.
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <sys/syscall.h>
#include <unistd.h>

#define WM_QUIT 0x0012

typedef struct {
    void *hwnd;
    uint32_t message;
    uintptr_t wParam;
    intptr_t lParam;
    uint32_t time;
    int32_t ptX, ptY;
} MSG;

struct queued { uint32_t thread; MSG msg; struct queued *next; };

static struct queued *head;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t posted = PTHREAD_COND_INITIALIZER;

int PostThreadMessage(uint32_t thread, uint32_t message, uintptr_t wParam, intptr_t lParam) {
    struct queued *q = calloc(1, sizeof *q);
    if (q == NULL)
        return 0;
    q->thread = thread;
    q->msg.message = message;
    q->msg.wParam = wParam;
    q->msg.lParam = lParam;
    pthread_mutex_lock(&lock);
    struct queued **end = &head;
    while (*end != NULL)
        end = &(*end)->next;
    *end = q;
    pthread_cond_broadcast(&posted);
    pthread_mutex_unlock(&lock);
    return 1;
}

int GetMessage(MSG *msg, void *hwnd, uint32_t filterMin, uint32_t filterMax) {
    uint32_t self = (uint32_t)syscall(SYS_gettid);
    pthread_mutex_lock(&lock);
    for (;;) {
        for (struct queued **q = &head; *q != NULL; q = &(*q)->next) {
            if ((*q)->thread == self) {
                struct queued *found = *q;
                *q = found->next;
                pthread_mutex_unlock(&lock);
                *msg = found->msg;
                free(found);
                return msg->message != WM_QUIT;
            }
        }
        pthread_cond_wait(&posted, &lock);
    }
}

int TranslateMessage(const MSG *msg) {
    return 0;
}

intptr_t DispatchMessage(const MSG *msg) {
    return 0;
}
