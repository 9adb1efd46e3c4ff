/* Stand-in for the ARSC sound-card library (arsc.dll, a device behind a Windows DLL), with only
 * the functions SoundCard calls, under plain names that Quavoza's App.config maps. It behaves as a
 * device does: segments complete in real time at the rate it was opened with, ar_io_stop ends
 * them, and what it records is the sound it last played (a loopback: the listener repeats the
 * stimulus), silence past its end and before anything was played.
 * Buffers hold, segment by segment, each channel's size[s] samples in turn. */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define NOT_FOUND -1
#define NOT_OPEN -2
#define BUSY -3

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;
static pthread_t thread;
static int is_open, prepared, started, running, stopping, cur_seg, nseg, in_chan, out_chan;
static double rate;
static int32_t *in_data, *out_data, *size;
static int32_t *last, *next;   /* the last sound played and the one playing, channel by channel */
static long last_len, last_stride, next_len;
static struct timespec t0;

static struct timespec after(struct timespec t, double seconds)
{
	long ns = t.tv_nsec + (long)((seconds - (long)seconds) * 1e9);
	t.tv_sec += (long)seconds + ns / 1000000000L;
	t.tv_nsec = ns % 1000000000L;
	return t;
}

static void *run(void *arg)
{
	long pos = 0, in_base = 0;
	int s;
	pthread_mutex_lock(&lock);
	for (s = 0; s < nseg; s++) {
		struct timespec due = after(t0, (pos + size[s]) / rate);
		while (!stopping && pthread_cond_timedwait(&changed, &lock, &due) != ETIMEDOUT)
			;
		if (stopping)
			break;
		if (in_data) {
			int c;
			long k;
			for (c = 0; c < in_chan; c++)
				for (k = 0; k < size[s]; k++)
					in_data[in_base + c * size[s] + k] = last && c < out_chan && pos + k < last_len
						? last[c * last_stride + pos + k] : 0;
			in_base += (long)size[s] * in_chan;
		}
		pos += size[s];
		cur_seg = s + 1;
		pthread_cond_broadcast(&changed);
	}
	if (next) {
		struct timespec now;
		double played;
		clock_gettime(CLOCK_REALTIME, &now);
		played = ((now.tv_sec - t0.tv_sec) + (now.tv_nsec - t0.tv_nsec) / 1e9) * rate;
		free(last);
		last = next;
		last_stride = next_len;
		last_len = played < next_len ? (long)played : next_len;
		next = NULL;
	}
	running = 0;
	pthread_cond_broadcast(&changed);
	pthread_mutex_unlock(&lock);
	return NULL;
}

int ar_find_dev(int flags)
{
	return 0;
}

int ar_dev_name(int dev, char *name, int len)
{
	if (dev != 0)
		return NOT_FOUND;
	snprintf(name, len, "ARSC stand-in (loopback)");
	return 0;
}

int ar_err_msg(int code, char *msg, int len)
{
	snprintf(msg, len, "%s", code == NOT_FOUND ? "No such device" : code == NOT_OPEN
		? "Device not open or not prepared" : code == BUSY ? "Device busy" : "Unknown error");
	return 0;
}

int ar_io_open(int dev, double r, int ic, int oc)
{
	if (dev != 0)
		return NOT_FOUND;
	rate = r;
	in_chan = ic;
	out_chan = oc;
	is_open = 1;
	return 0;
}

double ar_get_rate(int dev)
{
	return rate;
}

int ar_io_stop(int dev)
{
	if (!is_open)
		return NOT_OPEN;
	if (started) {
		pthread_mutex_lock(&lock);
		stopping = 1;
		pthread_cond_broadcast(&changed);
		pthread_mutex_unlock(&lock);
		pthread_join(thread, NULL);
		started = 0;
	}
	return 0;
}

int ar_io_close(int dev)
{
	ar_io_stop(dev);
	is_open = prepared = 0;
	return 0;
}

int ar_io_prepare_vb(int dev, int32_t *in, int32_t *out, int32_t *sz, int n, int nswp)
{
	if (!is_open)
		return NOT_OPEN;
	if (started)
		return BUSY;
	free(size);
	size = malloc(n * sizeof(int32_t));
	memcpy(size, sz, n * sizeof(int32_t));
	nseg = n;
	in_data = in;
	out_data = out;
	prepared = 1;
	return 0;
}

int ar_io_start(int dev)
{
	int s, c;
	long k, pos = 0, base = 0;
	if (!is_open || !prepared)
		return NOT_OPEN;
	if (started)
		return BUSY;
	next = NULL;
	if (out_data) {
		for (next_len = 0, s = 0; s < nseg; s++)
			next_len += size[s];
		next = calloc(next_len * out_chan + 1, sizeof(int32_t));
		for (s = 0; s < nseg; s++) {
			for (c = 0; c < out_chan; c++)
				for (k = 0; k < size[s]; k++)
					next[c * next_len + pos + k] = out_data[base + c * size[s] + k];
			pos += size[s];
			base += (long)size[s] * out_chan;
		}
	}
	cur_seg = stopping = 0;
	running = started = 1;
	clock_gettime(CLOCK_REALTIME, &t0);
	pthread_create(&thread, NULL, run, NULL);
	return 0;
}

/* Waits up to a hundredth of a second for the segment to change; returns the segment playing,
 * nseg when all are done. */
int ar_io_wait_seg(int dev)
{
	int seen, r;
	struct timespec due;
	if (!is_open)
		return NOT_OPEN;
	pthread_mutex_lock(&lock);
	seen = cur_seg;
	clock_gettime(CLOCK_REALTIME, &due);
	due = after(due, 0.01);
	while (running && cur_seg == seen && pthread_cond_timedwait(&changed, &lock, &due) != ETIMEDOUT)
		;
	r = cur_seg;
	pthread_mutex_unlock(&lock);
	return r;
}

int ar_io_cur_seg(int dev)
{
	return is_open ? cur_seg : NOT_OPEN;
}
