/*
 * Stand-in for the two kernel32.dll calls the server makes, built as libkernel32.so for Mono's
 * P/Invoke: the OS thread id (the one the user32 stand-in's queues key on) and the process id.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <sys/syscall.h>
#include <unistd.h>

uint32_t GetCurrentThreadId(void) {
    return (uint32_t)syscall(SYS_gettid);
}

uint32_t GetCurrentProcessId(void) {
    return (uint32_t)getpid();
}
