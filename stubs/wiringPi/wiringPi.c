/*
 * Stand-in for the wiringPi C library (the Raspberry Pi's GPIO header), for machines without
 * one. It exports the calls BriteLio.Raspberry.IOPin makes, with physical pin numbers, and keeps
 * each pin's level as a text file named by its number in the folder that WIRINGPI_PINS names
 * (default "gpio" in the working folder): soft PWM outputs are written there as 0..range, and
 * digitalRead returns 1 when the file holds a non-zero number, else 0.
 */
#include <stdio.h>
#include <stdlib.h>
#include <sys/stat.h>

#define PINS 41

static int ranges[PINS];

static const char *folder(void)
{
    const char *dir = getenv("WIRINGPI_PINS");
    return dir && *dir ? dir : "gpio";
}

static void path(int pin, char *buffer, size_t size)
{
    snprintf(buffer, size, "%s/%d", folder(), pin);
}

static void writeLevel(int pin, int value)
{
    char file[4096];
    FILE *f;

    mkdir(folder(), 0777);
    path(pin, file, sizeof file);
    f = fopen(file, "w");
    if (f)
    {
        fprintf(f, "%d\n", value);
        fclose(f);
    }
}

int wiringPiSetupPhys(void)
{
    mkdir(folder(), 0777);
    return 0;
}

void pinMode(int pin, int mode)
{
    char file[4096];
    FILE *f;

    (void)mode;
    path(pin, file, sizeof file);
    f = fopen(file, "r");
    if (f)
        fclose(f);
    else
        writeLevel(pin, 0);
}

int digitalRead(int pin)
{
    char file[4096];
    FILE *f;
    int value = 0;

    path(pin, file, sizeof file);
    f = fopen(file, "r");
    if (!f)
        return 0;
    if (fscanf(f, "%d", &value) != 1)
        value = 0;
    fclose(f);
    return value != 0;
}

int softPwmCreate(int pin, int initialValue, int pwmRange)
{
    if (pin < 0 || pin >= PINS)
        return -1;
    ranges[pin] = pwmRange;
    writeLevel(pin, initialValue);
    return 0;
}

void softPwmWrite(int pin, int value)
{
    if (pin < 0 || pin >= PINS)
        return;
    if (value < 0)
        value = 0;
    if (ranges[pin] > 0 && value > ranges[pin])
        value = ranges[pin];
    writeLevel(pin, value);
}
