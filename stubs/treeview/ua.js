// Stands in for script/ua.js, the browser check that the tree page of SqlSpec loads before
// script/ftiens4.js. The replacement tree script uses only the standard DOM, so nothing is
// needed here.
