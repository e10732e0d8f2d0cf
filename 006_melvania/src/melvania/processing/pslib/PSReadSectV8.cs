namespace melvania.processing.pslib
{
        /// <summary>
        /// This adds nothing to PSReadSect and exists only as its own type name.
        /// </summary>
        class PSReadSectV8 : PSReadSect
        {
        }

}
