' Stand-in for the maker's systeminfo.vbs, which its activation library uses; this one does nothing.
