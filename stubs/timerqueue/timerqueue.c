/*
 * Stand-in for the timer-queue calls of Windows' kernel32.dll (CreateTimerQueueTimer,
 * ChangeTimerQueueTimer, DeleteTimerQueueTimer), which Mono on Linux cannot provide. 003's
 * FENLEVEL_GIFAnimator reaches it through the dllmap in 003_WeltaLor/WeltaLor.dll.config.
 * Only the default queue is kept: the queue handle and the flags are ignored. Each timer runs
 * on its own thread, waits DueTime ms, calls Callback(Parameter, TRUE), then every Period ms
 * (0 = once). Delete does not wait for a running callback, so the callback may delete its
 * own timer.
 *
 * Build: gcc -shared -fPIC -O2 -pthread -o stubs/timerqueue/libtimerqueue.so stubs/timerqueue/timerqueue.c
 */
#include <pthread.h>
#include <stdlib.h>
#include <time.h>

/* The managed WaitOrTimerDelegate marshals its bool as a 4-byte BOOL. */
typedef void (*WaitOrTimerCallback)(void *parameter, int timerOrWaitFired);

typedef struct QueueTimer
{
    struct QueueTimer *next;
    pthread_cond_t wake;
    WaitOrTimerCallback callback;
    void *parameter;
    unsigned int due;
    unsigned int period;
    int changed;
    int deleted;
} QueueTimer;

/* One lock guards the list of live timers and every timer's fields. */
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static QueueTimer *timers;

static void add_ms(struct timespec *t, unsigned int ms)
{
    t->tv_sec += ms / 1000;
    t->tv_nsec += (long)(ms % 1000) * 1000000L;
    if (t->tv_nsec >= 1000000000L)
    {
        t->tv_sec++;
        t->tv_nsec -= 1000000000L;
    }
}

/* Takes a live timer out of the list; returns 0 if the handle names none. */
static int unlink_timer(QueueTimer *timer)
{
    for (QueueTimer **p = &timers; *p; p = &(*p)->next)
    {
        if (*p == timer)
        {
            *p = timer->next;
            return 1;
        }
    }
    return 0;
}

static void *run(void *arg)
{
    QueueTimer *timer = arg;
    struct timespec deadline;
    int armed = 1;

    pthread_mutex_lock(&lock);
    clock_gettime(CLOCK_MONOTONIC, &deadline);
    add_ms(&deadline, timer->due);
    while (!timer->deleted)
    {
        if (timer->changed)
        {
            /* Change restarts the count from now with the new due time. */
            timer->changed = 0;
            armed = 1;
            clock_gettime(CLOCK_MONOTONIC, &deadline);
            add_ms(&deadline, timer->due);
            continue;
        }
        if (!armed)
        {
            pthread_cond_wait(&timer->wake, &lock);
            continue;
        }
        if (pthread_cond_timedwait(&timer->wake, &lock, &deadline) == 0)
        {
            continue;
        }
        if (timer->deleted || timer->changed)
        {
            continue;
        }
        /* Called without the lock, so the callback may change or delete this timer. */
        pthread_mutex_unlock(&lock);
        timer->callback(timer->parameter, 1);
        pthread_mutex_lock(&lock);
        if (timer->period == 0)
        {
            armed = 0;
        }
        else
        {
            add_ms(&deadline, timer->period);
        }
    }
    pthread_mutex_unlock(&lock);
    pthread_cond_destroy(&timer->wake);
    free(timer);
    return NULL;
}

int CreateTimerQueueTimer(void **phNewTimer, void *TimerQueue, WaitOrTimerCallback Callback,
                          void *Parameter, unsigned int DueTime, unsigned int Period,
                          unsigned int Flags)
{
    pthread_condattr_t attr;
    pthread_t thread;
    QueueTimer *timer = calloc(1, sizeof(QueueTimer));
    if (!timer || !phNewTimer || !Callback)
    {
        free(timer);
        return 0;
    }
    timer->callback = Callback;
    timer->parameter = Parameter;
    timer->due = DueTime;
    timer->period = Period;
    pthread_condattr_init(&attr);
    pthread_condattr_setclock(&attr, CLOCK_MONOTONIC);
    pthread_cond_init(&timer->wake, &attr);
    pthread_condattr_destroy(&attr);

    pthread_mutex_lock(&lock);
    *phNewTimer = timer;
    timer->next = timers;
    timers = timer;
    if (pthread_create(&thread, NULL, run, timer) != 0)
    {
        unlink_timer(timer);
        pthread_mutex_unlock(&lock);
        pthread_cond_destroy(&timer->wake);
        free(timer);
        *phNewTimer = NULL;
        return 0;
    }
    pthread_detach(thread);
    pthread_mutex_unlock(&lock);
    return 1;
}

int ChangeTimerQueueTimer(void *TimerQueue, void *Timer, unsigned int DueTime, unsigned int Period)
{
    int found = 0;
    pthread_mutex_lock(&lock);
    for (QueueTimer *timer = timers; timer; timer = timer->next)
    {
        if (timer == Timer)
        {
            timer->due = DueTime;
            timer->period = Period;
            timer->changed = 1;
            pthread_cond_signal(&timer->wake);
            found = 1;
            break;
        }
    }
    pthread_mutex_unlock(&lock);
    return found;
}

int DeleteTimerQueueTimer(void *TimerQueue, void *Timer, void *CompletionEvent)
{
    int found;
    pthread_mutex_lock(&lock);
    found = unlink_timer(Timer);
    if (found)
    {
        /* The timer's thread frees it once any running callback has returned. */
        ((QueueTimer *)Timer)->deleted = 1;
        pthread_cond_signal(&((QueueTimer *)Timer)->wake);
    }
    pthread_mutex_unlock(&lock);
    return found;
}
