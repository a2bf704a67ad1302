// Stands in for script/ftiens4.js, the folding tree script that the tree page of SqlSpec loads.
// It honours what script/tree_*.js calls: the settings below, gFld(text, href), addChildren,
// foldersTree, treeID, and initializeDocument() from the tree page's body.

var USETEXTLINKS = 0, STARTALLOPEN = 0, HIGHLIGHT = 0, HIGHLIGHT_BG = "gray", PRESERVESTATE = 0;
var GLOBALTARGET = "B", BUILDALL = 0, USEICONS = 1, USEFRAMES = 1, WRAPTEXT = 0, ICONPATH = "";
var foldersTree = null;
var highlighted = null;

function Folder(text, href) {
  this.desc = text;
  this.hreference = href;
  this.children = [];
}

Folder.prototype.addChildren = function (list) {
  for (var i = 0; i < list.length; i++)
    this.children.push(list[i]);
};

// a tree node; every node, leaf or folder, is made with gFld
function gFld(text, href) {
  return new Folder(text, href);
}

// the frame or window that the pages open in
function treeTarget() {
  if (GLOBALTARGET == "B") return "_blank";
  if (GLOBALTARGET == "T") return "_top";
  if (GLOBALTARGET == "S" || !USEFRAMES) return "_self";
  return "basefrm";
}

function setOpen(toggle, box, open) {
  box.style.display = open ? "" : "none";
  toggle.firstChild.nodeValue = open ? "\u2212" : "+";
}

// one row (toggle and label) followed by a box holding the children
function buildNode(parent, node, open) {
  var row = parent.appendChild(document.createElement("table"));
  row.cellPadding = 0;
  row.cellSpacing = 0;
  var tr = row.insertRow(-1);
  var toggle = tr.insertCell(-1);
  var label = tr.insertCell(-1);
  toggle.style.width = "1em";
  toggle.appendChild(document.createTextNode(node.children.length > 0 ? "+" : "\u00a0"));
  if (WRAPTEXT) label.style.whiteSpace = "normal";

  var text = label;
  if (node.hreference && USETEXTLINKS) {
    text = label.appendChild(document.createElement("a"));
    text.href = node.hreference;
    text.target = treeTarget();
  }
  text.appendChild(document.createTextNode(node.desc));

  if (node.children.length > 0) {
    var box = parent.appendChild(document.createElement("div"));
    box.style.marginLeft = "1em";
    for (var i = 0; i < node.children.length; i++)
      buildNode(box, node.children[i], STARTALLOPEN);
    setOpen(toggle, box, open);
    toggle.style.cursor = "pointer";
    toggle.onclick = function () { setOpen(toggle, box, box.style.display == "none"); };
    if (!node.hreference || !USETEXTLINKS)
      label.onclick = toggle.onclick;
  }
  label.onmousedown = function () {
    if (!HIGHLIGHT) return;
    if (highlighted) highlighted.style.backgroundColor = "";
    highlighted = label;
    label.style.backgroundColor = HIGHLIGHT_BG;
  };
}

// draws the tree into the page; the top node starts open
function initializeDocument() {
  if (foldersTree)
    buildNode(document.body, foldersTree, 1);
}
