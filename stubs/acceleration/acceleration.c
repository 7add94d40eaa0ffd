/* Plain stand-in for the native library acceleration.dll, which cannot be had here.
   SharedUtils.getXML calls its Load(int) first and uses no result from it; this one does nothing. */
void Load(int test)
{
  (void)test;
}
