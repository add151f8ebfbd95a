/*
 * Callback type that receives a PdfProgressArgs and returns nothing.
 */
using System;

namespace PdfWrite
{
    public delegate void Progress(PdfProgressArgs pdfProgress);
}
