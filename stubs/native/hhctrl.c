/* Stand-in for hhctrl.ocx, which this host lacks: there is no compiled-help viewer here, so no
 * help window opens and HtmlHelp answers NULL, as it does when it cannot show a topic. */
void *HtmlHelpW(void *caller, const unsigned short *file, unsigned int command, void *data)
{
    (void)caller; (void)file; (void)command; (void)data;
    return 0;
}
