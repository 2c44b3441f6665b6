/* Stand-in for the fixture's LED / push-button controller, the serial device 003's CfcLedController
 * drives at 19200 baud. Its serial port is a pseudo-terminal whose slave is linked to the path given
 * (the path the setting LED_CONTROLLER_PORT names). It keeps each board's LEDs in the state file given,
 * one line a board ("board01=GREEN ON"), and answers each command it carries out with the command:
 *   S<nn><letter>  sets board nn's LEDs (board 00: every board): R/T red on/blinking, B/N blue,
 *                  G/H green, A/S all on/blinking, D all off;
 *   I<nn>          numbers the slave board on the bus nn (it starts with its LEDs off).
 * A board number typed on its standard input is a press of that board's push button, sent as "Bu"
 * and a byte holding the board in its lower five bits.
 * Usage: ledcontroller <port link> <state file>. Built by the CfcNexTest build (make). */
#define _GNU_SOURCE
#include <fcntl.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>

#define BOARDS 100

static char leds[BOARDS][24];
static const char *state_file;

static void save(void)
{
    char temp[4096];
    FILE *f;
    int b;
    snprintf(temp, sizeof temp, "%s.new", state_file);
    f = fopen(temp, "w");
    if (f == NULL)
        return;
    for (b = 1; b < BOARDS; b++)
        if (leds[b][0] != '\0')
            fprintf(f, "board%02d=%s\n", b, leds[b]);
    fclose(f);
    rename(temp, state_file);
}

static void load(void)
{
    char line[256];
    int b;
    FILE *f = fopen(state_file, "r");
    if (f == NULL)
        return;
    while (fgets(line, sizeof line, f) != NULL)
        if (sscanf(line, "board%2d=", &b) == 1 && b > 0 && b < BOARDS && strchr(line, '=') != NULL)
        {
            snprintf(leds[b], sizeof leds[b], "%s", strchr(line, '=') + 1);
            leds[b][strcspn(leds[b], "\r\n")] = '\0';
        }
    fclose(f);
}

static const char *setting(char letter)
{
    static const char *letters = "RTBNGHASD";
    static const char *settings[] = { "RED ON", "RED BLINKING", "BLUE ON", "BLUE BLINKING", "GREEN ON",
        "GREEN BLINKING", "ALL ON", "ALL BLINKING", "ALL OFF" };
    const char *at = strchr(letters, letter);
    return letter != '\0' && at != NULL ? settings[at - letters] : NULL;
}

/* Carries out the command at the start of the n bytes; the number of bytes it takes (0: incomplete). */
static int command(int master, const char *c, int n)
{
    int board, b, length = c[0] == 'S' ? 4 : c[0] == 'I' ? 3 : 1;
    if (n < length)
        return 0;
    if (length == 1 || c[1] < '0' || c[1] > '9' || c[2] < '0' || c[2] > '9' || (length == 4 && setting(c[3]) == NULL))
        return 1;
    board = (c[1] - '0') * 10 + c[2] - '0';
    if (c[0] == 'I' && board > 0 && leds[board][0] == '\0')
        strcpy(leds[board], "ALL OFF");
    for (b = 1; c[0] == 'S' && b < BOARDS; b++)
        if (b == board || (board == 0 && leds[b][0] != '\0'))
            strcpy(leds[b], setting(c[3]));
    save();
    if (write(master, c, length) != length)
        perror("ledcontroller: reply");
    return length;
}

int main(int argc, char **argv)
{
    struct pollfd fds[2];
    struct termios raw;
    char pending[256], line[64];
    int master, slave, n = 0, used;
    if (argc != 3)
    {
        fprintf(stderr, "usage: ledcontroller <port link> <state file>\n");
        return 2;
    }
    state_file = argv[2];
    load();
    save();
    master = posix_openpt(O_RDWR | O_NOCTTY);
    if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
    {
        perror("ledcontroller: pseudo-terminal");
        return 1;
    }
    /* The slave stays open here too, so the port outlives the program's opens and closes. */
    slave = open(ptsname(master), O_RDWR | O_NOCTTY);
    unlink(argv[1]);
    if (slave < 0 || tcgetattr(slave, &raw) != 0 || symlink(ptsname(master), argv[1]) != 0)
    {
        perror("ledcontroller: port link");
        return 1;
    }
    cfmakeraw(&raw);
    tcsetattr(slave, TCSANOW, &raw);
    printf("ledcontroller: %s on %s\n", argv[1], ptsname(master));
    fflush(stdout);
    fds[0].fd = master;
    fds[0].events = POLLIN;
    fds[1].fd = STDIN_FILENO;
    fds[1].events = POLLIN;
    while (poll(fds, 2, -1) > 0)
    {
        if (fds[0].revents & POLLIN)
        {
            int got = read(master, pending + n, sizeof pending - n);
            if (got <= 0)
                return 1;
            n += got;
            while (n > 0 && (used = command(master, pending, n)) > 0)
            {
                n -= used;
                memmove(pending, pending + used, n);
            }
        }
        if (fds[1].revents != 0)
        {
            if (fgets(line, sizeof line, stdin) == NULL)
                fds[1].fd = -1;
            else if (atoi(line) > 0)
            {
                char press[3] = { 'B', 'u', (char)(0x40 | (atoi(line) & 0x1F)) };
                if (write(master, press, 3) != 3)
                    perror("ledcontroller: push button");
            }
        }
    }
    return 1;
}
