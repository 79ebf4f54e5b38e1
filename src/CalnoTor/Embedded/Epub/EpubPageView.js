// The chapter page in the reader (005 EpubChapterViewController): laid out in columns one screen wide, so the
// web view pages through it horizontally; the reader's font size, colour style and font family are classes on
// <html> (see Style.css).

// Pages the chapter horizontally, one screen a page.
function HorizontalAndroid() {
    document.documentElement.classList.add("horizontal");
}

// Wraps each sentence of the paragraphs' text in <span class="sentence">; the text itself stays as it was.
function wrappingSentencesWithinPTags() {
    var paragraphs = document.getElementsByTagName("p");
    for (var i = 0; i < paragraphs.length; i++) {
        var walker = document.createTreeWalker(paragraphs[i], NodeFilter.SHOW_TEXT, null);
        var texts = [];
        while (walker.nextNode())
            texts.push(walker.currentNode);
        texts.forEach(function (text) {
            if (text.parentNode.className === "sentence")
                return;
            var sentences = (text.nodeValue.match(/[^.!?]*(?:[.!?]+|$)\s*/g) || []).filter(function (s) { return s.length > 0; });
            var fragment = document.createDocumentFragment();
            sentences.forEach(function (sentence) {
                var span = document.createElement("span");
                span.className = "sentence";
                span.textContent = sentence;
                fragment.appendChild(span);
            });
            text.parentNode.replaceChild(fragment, text);
        });
    }
}

// The chapter is cut into pages one screen wide: reports the page on screen.
function sliceEpub() {
    reportActivePages();
}

// The page on screen, as its zero-based number in the chapter.
function reportActivePages() {
    var width = window.innerWidth;
    if (!width)
        return;
    callActivePagesURL([String(Math.round(window.scrollX / width))]);
}

var activePagesTimer;
window.addEventListener("scroll", function () {
    clearTimeout(activePagesTimer);
    activePagesTimer = setTimeout(reportActivePages, 200);
});

function setFontSize(size) {
    setSetting(["textSizeOne", "textSizeTwo", "textSizeThree", "textSizeFour", "textSizeFive", "textSizeSix"], size);
}

// 'branco' (white), 'preto' (black), 'sepia' or 'none'.
function setColorStyle(style) {
    setSetting(["color-branco", "color-preto", "color-sepia"], "color-" + style);
}

function setFontName(name) {
    setSetting(["font-andada", "font-lato", "font-lora", "font-raleway", "font-arial", "font-helvetica",
        "font-timesnewroman", "font-couriernew", "font-verdana"], "font-" + name);
}

// One class of the group on <html>: the given one, or none when it is not of the group ('none').
function setSetting(group, name) {
    var classes = document.documentElement.classList;
    group.forEach(function (n) { classes.remove(n); });
    if (group.indexOf(name) >= 0)
        classes.add(name);
}
