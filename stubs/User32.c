/* Stand-in for the keyboard-layout calls of Windows' User32.dll that Keyboard makes, for the two
   layouts it switches between: US English (00000409) and Russian (00000419). */
#include <string.h>
#include <uchar.h>
#include <stdint.h>

#define ENGLISH 0x04090409
#define RUSSIAN 0x04190419

static uintptr_t current = ENGLISH;

/* The keys that give a character, by virtual-key code, and what each gives in each layout. */
static const unsigned char keys[] = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ\xBA\xBB\xBC\xBD\xBE\xBF\xC0\xDB\xDC\xDD\xDE ";
static const char16_t *english[2] = {
    u"0123456789abcdefghijklmnopqrstuvwxyz;=,-./`[\\]' ",
    u")!@#$%^&*(ABCDEFGHIJKLMNOPQRSTUVWXYZ:+<_>?~{|}\" " };
static const char16_t *russian[2] = {
    u"0123456789фисвуапршолдьтщзйкыегмцчняж=б-ю.ёх\\ъэ ",
    u")!\"№;%:?*(ФИСВУАПРШОЛДЬТЩЗЙКЫЕГМЦЧНЯЖ+Б_Ю,ЁХ/ЪЭ " };

void *GetKeyboardLayout(int idThread)
{
    return (void *)current;
}

int GetKeyboardState(unsigned char *state)
{
    memset(state, 0, 256);
    return 1;
}

void *LoadKeyboardLayout(const char *klid, int flags)
{
    if (strcmp(klid, "00000409") == 0)
        current = ENGLISH;
    else if (strcmp(klid, "00000419") == 0)
        current = RUSSIAN;
    else
        return 0;
    return (void *)current;
}

int ToUnicodeEx(int vk, int scan, const unsigned char *state, char16_t *buf, int size, int flags, void *hkl)
{
    const unsigned char *key = vk > 0 && vk < 256 ? memchr(keys, vk, sizeof keys - 1) : 0;
    if (!key || size < 1)
        return 0;
    *buf = ((uintptr_t)hkl == RUSSIAN ? russian : english)[(state[0x10] & 0x80) != 0][key - keys];
    return 1;
}
