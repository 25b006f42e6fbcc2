// Quick access page: the browser fills the grid through these functions, and the page reports
// clicks (ClickItem) and drag-and-drop reordering (DropComplete) to window.external.
var currentPage = '';
var dragTile = null;

function ClickItem(command) {
    window.external.ClickItem(command);
}

function RemoveItem() {
    var grid = document.getElementById('grid');
    while (grid.firstChild) {
        grid.removeChild(grid.firstChild);
    }
}

function SetPageTitle(title) {
    document.getElementById('title').textContent = title;
}

function SetBackButtonVisibel(visible, parentUid) {
    document.getElementById('back').style.display = visible ? '' : 'none';
}

function SetCurrentPage(uid) {
    currentPage = uid;
}

// uid of the folder shown, '' on the top page.
function GetCurrentPage() {
    return currentPage;
}

// isLink: the command is a URL to open; otherwise it is script to run (e.g. ClickItem('ssbp:home');).
// Tiles with a uid on the top page can be reordered when editable is "true".
function AddItem(name, command, image, icon, isLink, uid, editable) {
    document.getElementById('grid').appendChild(CreateTile(name, command, image, icon, isLink, uid, editable));
}

// Same as AddItem, but the tile goes before the trailing tiles without a uid (Customize).
function InsertItem(name, command, image, icon, isLink, uid, editable) {
    var grid = document.getElementById('grid');
    var before = null;
    for (var i = 0; i < grid.children.length; i++) {
        if (!grid.children[i].getAttribute('data-uid')) {
            before = grid.children[i];
            break;
        }
    }
    grid.insertBefore(CreateTile(name, command, image, icon, isLink, uid, editable), before);
}

function CreateTile(name, command, image, icon, isLink, uid, editable) {
    var tile = document.createElement('a');
    tile.className = 'tile';
    tile.title = name;
    if (uid) {
        tile.setAttribute('data-uid', uid);
    }
    tile.onclick = function () {
        if (isLink) {
            location.href = command;
        } else {
            new Function(command)();
        }
        return false;
    };
    var img = document.createElement('img');
    img.className = 'image';
    img.src = image;
    img.id = 'image' + (uid || '');
    tile.appendChild(img);
    if (icon) {
        var fav = document.createElement('img');
        fav.className = 'favicon';
        fav.src = icon;
        fav.id = 'favicon' + (uid || '');
        tile.appendChild(fav);
    }
    var label = document.createElement('span');
    label.className = 'name';
    label.textContent = name;
    tile.appendChild(label);
    if (uid && editable === 'true' && currentPage === '') {
        tile.draggable = true;
        tile.ondragstart = function (e) {
            dragTile = tile;
            e.dataTransfer.effectAllowed = 'move';
            e.dataTransfer.setData('text', uid);
        };
        tile.ondragover = function (e) {
            if (dragTile && dragTile !== tile) {
                e.preventDefault();
                tile.classList.add('dragover');
            }
        };
        tile.ondragleave = function () {
            tile.classList.remove('dragover');
        };
        tile.ondrop = function (e) {
            e.preventDefault();
            tile.classList.remove('dragover');
            if (!dragTile || dragTile === tile) {
                return;
            }
            var tiles = SortableTiles();
            var st = tiles.indexOf(dragTile);
            var ed = tiles.indexOf(tile);
            var grid = document.getElementById('grid');
            grid.insertBefore(dragTile, st < ed ? tile.nextSibling : tile);
            dragTile = null;
            window.external.DropComplete(st, ed);
        };
        tile.ondragend = function () {
            dragTile = null;
        };
    }
    return tile;
}

function SortableTiles() {
    var list = [];
    var tiles = document.getElementById('grid').children;
    for (var i = 0; i < tiles.length; i++) {
        if (tiles[i].draggable) {
            list.push(tiles[i]);
        }
    }
    return list;
}
