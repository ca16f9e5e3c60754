/*
 * Stand-in for the device's NN3 library (NN3Dll.dll), which asks the connected products on the
 * network for their versions. Built as libNN3Dll.so for DllController.DllAccess under Mono.
 * The products that answer are read from the text file named by NN3_PRODUCTS, one a line:
 *   unique ID (16 hex digits),name,nickname,present version,kind (0 direct, 1 relay, 2 own),IPv4
 * A missing or unset file means that no product answers.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_PRODUCTS 64

typedef struct {
	unsigned char UniqueID[8];
	char ProductName[33];
	char Nickname[33];
	char PresentVersion[33];
	unsigned char IsMyProduct;
	unsigned char IpAddress[4];
} PRODUCT;

static PRODUCT heard[MAX_PRODUCTS];
static int heardCount;

void InitializeNN3Dll(void) { heardCount = 0; }

void EndNN3Dlls(void) { heardCount = 0; }

/* Copies the next comma-separated field into a zero-padded 33-byte field. */
static char *nextField(char *s, char *field)
{
	char *end = strchr(s, ',');
	size_t len = end ? (size_t)(end - s) : strcspn(s, "\r\n");
	memset(field, 0, 33);
	memcpy(field, s, len > 32 ? 32 : len);
	return end ? end + 1 : s + len;
}

void RequestProductInfo(void)
{
	const char *path = getenv("NN3_PRODUCTS");
	FILE *fp = path ? fopen(path, "r") : NULL;
	char line[256], id[33], kind[33], ip[33];

	heardCount = 0;
	if (fp == NULL)
		return;
	while (heardCount < MAX_PRODUCTS && fgets(line, sizeof line, fp) != NULL) {
		PRODUCT *p = &heard[heardCount];
		unsigned int a, b, c, d;
		char *s = nextField(line, id);
		s = nextField(s, p->ProductName);
		s = nextField(s, p->Nickname);
		s = nextField(s, p->PresentVersion);
		s = nextField(s, kind);
		nextField(s, ip);
		if (strlen(id) != 16 || sscanf(ip, "%u.%u.%u.%u", &a, &b, &c, &d) != 4)
			continue;
		for (int i = 0; i < 8; i++) {
			char hex[3] = { id[2 * i], id[2 * i + 1], 0 };
			p->UniqueID[i] = (unsigned char)strtoul(hex, NULL, 16);
		}
		p->IsMyProduct = (unsigned char)atoi(kind);
		p->IpAddress[0] = a; p->IpAddress[1] = b; p->IpAddress[2] = c; p->IpAddress[3] = d;
		heardCount++;
	}
	fclose(fp);
}

int GetNumOfProduct(void) { return heardCount; }

void GetProduct(int index, PRODUCT *product)
{
	if (index >= 0 && index < heardCount)
		*product = heard[index];
}

void SleepSystem(void) { fprintf(stderr, "NN3: the device is put to sleep\n"); }
