/* Stand-in for the native EncDecDLL.dll: its rijndael_decrypt hides the DB user and password
   from a reader. It decodes nothing: the buffer it is given gets an empty string. */
void rijndael_decrypt(const char *src, char *string_filled_in_dll)
{
    (void)src;
    string_filled_in_dll[0] = '\0';
}
